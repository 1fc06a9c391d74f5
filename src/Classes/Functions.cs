using System.Data;
using FirebirdSql.Data.FirebirdClient;

namespace RentaRia.Classes
{
    public static class Functions
    {
        /// <summary>
        /// Opens the command's connection unless it is already open; a command may be opened again
        /// after a close.
        /// </summary>
        public static void OpenConnection(this FbCommand cmd)
        {
            if (cmd.Connection.State != ConnectionState.Open)
                cmd.Connection.Open();
        }

        public static void OpenConnection(this FbConnection connection) => connection.Open();

        /// <summary>Closes without disposing, so the command can be reused; safe on null and twice.</summary>
        public static void CloseConnection(this FbCommand cmd) => cmd?.Connection?.Close();

        public static void CloseConnection(this FbConnection connection) => connection?.Close();

        /// <summary>
        /// True for null, DBNull, an empty string and a value type's default value (a setting not
        /// read yet).
        /// </summary>
        public static bool IsNullOrEmpty(this object value)
        {
            if (value == null || value == DBNull.Value)
                return true;
            if (value is string text)
                return text.Length == 0;
            var type = value.GetType();
            return type.IsValueType && value.Equals(Activator.CreateInstance(type));
        }

        /// <summary>Shows the dialog over the current top page.</summary>
        public static Task<EDialogResult> ShowPopupAsyncEx(string message, EDialogButtons eDialogButtons, string title = "")
        {
            var page = Application.Current.MainPage;
            if (page is NavigationPage navigationPage)
                page = navigationPage.CurrentPage;
            return Extensions.ShowPopupAsyncEx(page, message, eDialogButtons, title);
        }
    }
}
