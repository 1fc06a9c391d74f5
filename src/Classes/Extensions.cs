/*
 * Extension and helper methods for MAUI pages and Firebird commands. They show a modal popup that
 * returns the user's choice as an EDialogResult, fill a DataTable and leave its rows unchanged,
 * and trim a navigation stack down to its last page.
 */
using System.Data;
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Views;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Authentication;
using Microsoft.Maui.Layouts;

namespace RentaRia.Classes
{
    public static class Extensions
    {
        /// <summary>
        /// The popup cannot be dismissed by tapping outside it. Its result is turned into text and
        /// parsed back into EDialogResult, so the text must name a member of that enum.
        /// </summary>
        public static async Task<EDialogResult> ShowPopupAsyncEx(this Microsoft.Maui.Controls.Page page, string message, EDialogButtons eDialogButtons = EDialogButtons.Accept, string title = "")
        {
            var popup = new RentaRia.Pages.CustomViews.CustomPopup(message, eDialogButtons, title);
            popup.CanBeDismissedByTappingOutsideOfPopup = false;
            string result = "";
            // ShowPopupAsync runs on the main thread, and the result is captured from inside the
            // lambda.
            await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () => {
                result = (await page.ShowPopupAsync(popup)).ToString();
            });
            return Enum.Parse<EDialogResult>(result.ToString());
        }

        public static void FillWithDataAdapter(this FirebirdSql.Data.FirebirdClient.FbCommand fbCommand,System.Data.DataTable dt)
        {
            FbDataAdapter fbDataAdapter = new FbDataAdapter
            {
                SelectCommand = fbCommand,
                MissingSchemaAction = MissingSchemaAction.Add,
                //pentru ca apeleaza in interior RefreshOutputParams
                AcceptChangesDuringFill = false, 
            };
            fbDataAdapter.Fill(dt);
           
            // Fill did not accept changes, so the new rows are still marked Added. AcceptChanges
            // here marks every row in the table Unchanged.
            dt.AcceptChanges();
        }

        public static async Task ClearNavigationStack(INavigation navigation)
        {

            if (navigation == null)
                return;

            List<Microsoft.Maui.Controls.Page> pages = navigation.NavigationStack.ToList();

            // Every page except the last one, the top of the stack, is removed. With zero or one
            // page on the stack, nothing is removed.
            foreach (Microsoft.Maui.Controls.Page page in pages.Take(pages.Count - 1))
            {
                navigation.RemovePage(page);
            }

        }
    }
}
