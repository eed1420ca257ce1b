-- 会議室予約システムのテーブル (SQL Server)
CREATE TABLE T_COMPANY (
    ID int IDENTITY(1,1) PRIMARY KEY,
    CompanyName nvarchar(100) NOT NULL
);

CREATE TABLE T_MEMBER (
    ID int IDENTITY(1,1) PRIMARY KEY,
    CompanyID int NOT NULL,
    Name nvarchar(100) NOT NULL,
    Password nvarchar(100) NOT NULL,
    AdminFlag bit NOT NULL
);

CREATE TABLE T_ROOM (
    ID int IDENTITY(1,1) PRIMARY KEY,
    CompanyID int NOT NULL,
    RoomName nvarchar(100) NOT NULL,
    Visible bit NOT NULL
);

CREATE TABLE T_RESERVATION_LIST (
    ID int IDENTITY(1,1) PRIMARY KEY,
    CompanyID int NOT NULL,
    LeaderName nvarchar(100) NOT NULL,
    DeletePassword nvarchar(100) NOT NULL,
    RoomID int NOT NULL,
    ReservationDate date NOT NULL,
    ReservationTime time(0) NOT NULL,
    TimeSpan time(0) NOT NULL,
    ColorName nvarchar(50) NOT NULL
);
