/*
 * Holds the shared layout sizes for the reservation timeline, a lookup from WPF color names to
 * colors, message-box helpers and salted password hashing. The color table is built by reflection
 * over Colors the first time the class is used, and GetColor then only reads that cached
 * dictionary. HashPassword stores a "salt:hash" string, and VerifyPassword later splits that
 * string and recomputes the hash through the same DeriveKey settings.
 */
using System.Collections.Generic;
using System.Windows;
using System.Reflection;
using System;
using System.Windows.Media;
using System.Data;
using System.Security.Cryptography;

namespace RoomReservationSystem
{
    public static class ConstLibrary
    {
        /// <summary>
        /// BAR_WIDTH spans 24 hours, so one minute is 720 / 1440 = 0.5 px and GAP_LINE of 30 px is
        /// one hour.
        /// </summary>
        public const Double BAR_WIDTH = 720;
        public const Double BAR_HEIGHT = 50;
        public const Double LEFT_RECTANGLE = 70;
        public const Double TOP_RECTANGLE = 50;
        public const Double HEIGHT_LINE = 80.0;
        public const Double GAP_LINE = 30;
        public const Double HOUR_LABEL_ADJUST = 10;
        public const Double TOTAL_BAR_HEIGHT = 100;
        public const Double LEFT_ROOM_NAME = -25;

        private static Dictionary<string, Color> _dicColors = initColors();
        public static Color GetColor(string c)
        {
            // Keys are the exact property names of Colors, such as "Red"; any other name throws
            // KeyNotFoundException.
            return _dicColors[c];
        }
        private static Dictionary<string, Color> initColors()
        {
            Dictionary<string, Color> dic = new Dictionary<string, Color>();

            try
            {
                foreach (PropertyInfo p in typeof(Colors).GetProperties())
                {
                    dic[p.Name] = (Color)p.GetValue(null, null);
                }
            }
            catch (Exception ex)
            {
                // If reflection fails, a message box is shown and the colors added so far are
                // returned.
                ShowErrorMessage(ex.Message, "");
            }
            return dic;
        }

        /// <summary>
        /// エラーが発生した時の表示を表示する。
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="caption"></param>
        public static void ShowErrorMessage(string msg, string caption)
        {
            // An empty caption is replaced with a default title; a null caption throws here.
            if (caption.Length == 0)
                caption = "エラー";
            MessageBox.Show(msg, caption, MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        /// <summary>
        /// 情報を表示する
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="caption"></param>
        public static void ShowInfoMessage(string msg, string caption)
        {
            if (caption.Length == 0)
                caption = "情報";
            MessageBox.Show(msg, caption, MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        /// <summary>
        /// パスワードをソルト付きでハッシュ化する（「ソルト:ハッシュ」のBase64）。
        /// </summary>
        /// <param name="password">パスワード</param>
        public static string HashPassword(string password)
        {
            byte[] salt = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }
            // The 16 salt bytes become 24 Base64 characters and the 32-byte key becomes 44, so
            // with the colon the stored value is 69 characters.
            return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(DeriveKey(password, salt));
        }

        /// <summary>
        /// パスワードが、表のPassword列のいずれかのハッシュと一致するか確認する。
        /// </summary>
        /// <param name="password">パスワード</param>
        /// <param name="dt">Password列を持つ表</param>
        public static bool VerifyPassword(string password, DataTable dt)
        {
            bool ok = false;
            foreach (DataRow dr in dt.Rows)
            {
                string[] ary = dr["Password"].ToString().Split(':');
                // A value without a colon makes ary[1] throw, and text that is not Base64 makes
                // FromBase64String throw; neither is caught here.
                byte[] hash = Convert.FromBase64String(ary[1]);
                byte[] key = DeriveKey(password, Convert.FromBase64String(ary[0]));
                // Starting from the XOR of the lengths means keys of different length never match,
                // and every byte is compared instead of stopping at the first difference.
                int diff = hash.Length ^ key.Length;
                for (int i = 0; i < hash.Length && i < key.Length; i++)
                {
                    diff |= hash[i] ^ key[i];
                }
                // One matching row is enough to make the result true; an empty table returns
                // false.
                ok |= diff == 0;
            }
            return ok;
        }

        private static byte[] DeriveKey(string password, byte[] salt)
        {
            // PBKDF2 with HMAC-SHA256 and 100000 iterations; the same password and salt always
            // give the same 32 bytes, which verification depends on.
            using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(password, salt, 100000, HashAlgorithmName.SHA256))
            {
                return kdf.GetBytes(32);
            }
        }
    }
}
