/*
 * Runs the payment panel and opens the discount popup on the order tablet page. Each of the four
 * payment-mode buttons copies the selected order's total from the cached row at
 * IndexComandaSelectata into its own entry, zeroes the other three, then recomputes the amount
 * collected and the change against LabelIncasareTotalDePlata. Leaving a payment entry checks all
 * four entries, sums them and recomputes the same two labels. Both accept buttons check the
 * connection, show the activity indicator and await FinalizeazaIncasarea, and leave the page only
 * when comandaIncasata is set; the printing variant prints the receipt first. The discount handler
 * builds and wires a new discount popup, then closes the special operations popup before showing
 * it.
 */
using System.Globalization;
using Microsoft.Maui.Controls;
using RentaRia.Classes;
using RentaRia.Pages.Comanda;
using RentaRia.Pages.CustomViews;
using CommunityToolkit.Maui.Views;
using Keyboard = Microsoft.Maui.Keyboard;
using Microsoft.Maui.Graphics;

namespace RentaRia.Pages;

public partial class Page_Comanda_Tableta : ContentPage
{
    /// <summary>
    /// Only users with DiscountAdaos or admins reach the popup; anyone else gets the
    /// mesajLipsaDrept message with an empty title and nothing else changes.
    /// </summary>
    private async void buttonOSDiscount_Clicked(object sender, EventArgs e)
    {
        if (User.DiscountAdaos || User.IsAdmin)
        {
            // A new popup is created on every click, so each delegate below is attached once to
            // that instance and forwards to the page's own discount handlers.
            _customPopupDiscount = new CustomPopupDiscount();
            // Taps outside the popup are ignored, so it stays open until one of its own handlers
            // acts.
            _customPopupDiscount.CanBeDismissedByTappingOutsideOfPopup = false;
            _customPopupDiscount.ButtonDiscountTipArticol.Clicked += delegate (object s, EventArgs a)
            {
                buttonDiscountTipArticol_Clicked(s, a);
            };
            _customPopupDiscount.ButtonDiscountTipTotal.Clicked += delegate (object s, EventArgs b)
            {
                buttonDiscountTipTotal_Clicked(s, b);
            };
            _customPopupDiscount.ButtonDiscountModValoric.Clicked += delegate (object s, EventArgs d)
            {
                buttonDiscountModValoric_Clicked(s, d);
            };
            _customPopupDiscount.ButtonDiscountModProcentual.Clicked += delegate (object s, EventArgs g)
            {
                buttonDiscountModProcentual_Clicked(s, g);
            };
            _customPopupDiscount.ButtonDiscountAccepta.Clicked += delegate (object s, EventArgs h)
            {
                buttonDiscountAccepta_Clicked(s, h);
            };
            _customPopupDiscount.ButtonDiscountRenunta.Clicked += delegate (object s, EventArgs i)
            {
                buttonDiscountRenunta_Clicked(s, i);
            };
            // Pressing Enter in the discount entry runs the same path as the Accept button.
            _customPopupDiscount.EntryDiscount.Completed += delegate (object s, EventArgs p)
            {
                buttonDiscountAccepta_Clicked(s, p);
            };
            // A per-article discount is offered only while an order line is selected; otherwise
            // discountArticol is false, the article button is disabled and dimmed to half opacity,
            // and the discount applies to the total.
            if (selectedArticoleComanda != null)
            {
                discountArticol = true;
                _customPopupDiscount.ButtonDiscountTipArticol.IsEnabled = true;
                _customPopupDiscount.ButtonDiscountTipArticol.Opacity = 1.0;
                _customPopupDiscount.ButtonDiscountTipArticol.TextColor = Colors.Black;
                _customPopupDiscount.ButtonDiscountTipArticol.BorderColor = Colors.LightGray;
            }
            else
            {
                discountArticol = false;
                _customPopupDiscount.ButtonDiscountTipArticol.IsEnabled = false;
                _customPopupDiscount.ButtonDiscountTipArticol.Opacity = 0.5;
            }
            // Value mode is the default each time the popup opens, and the telephone keyboard
            // gives a numeric keypad for the amount.
            discountValoric = true;
            _customPopupDiscount.EntryDiscount.Keyboard = Keyboard.Telephone;
            // The box views mark the current choice, so exactly one of article or total and one of
            // value or percent is visible; the mode buttons must keep these in step with the two
            // flags.
            _customPopupDiscount.BoxviewDiscountArticol.IsVisible = discountArticol;
            _customPopupDiscount.BoxviewDiscountTotal.IsVisible = !discountArticol;
            _customPopupDiscount.BoxviewDiscountValoric.IsVisible = discountValoric;
            _customPopupDiscount.BoxviewDiscountProcentual.IsVisible = !discountValoric;
            _customPopupDiscount.EntryDiscount.Focus();
            // The special operations popup is dereferenced without a check, so this handler
            // expects to be started from inside that popup; its reference is cleared after
            // closing.
            _customPopupOperatiiSpeciale.Close();
            _customPopupOperatiiSpeciale = null;
            // The await completes only when the discount popup closes.
            await ((Page)this).ShowPopupAsync(_customPopupDiscount);
        }
        else
        {
            await this.ShowPopupAsyncEx(mesajLipsaDrept, EDialogButtons.Accept, "");
        }
    }

    /// <summary>
    /// One handler serves all four payment entries, and sender is the entry that lost focus. Any
    /// entry that fails VerificaValoareIncasare is reset to "0.00" first, so every parse below
    /// works on checked text.
    /// </summary>
    private void entryIncasare_Valoare_Unfocused(object sender, EventArgs e)
    {
        if (!VerificaValoareIncasare(((InputView)_viewIncasare.EntryIncasareValoareNumerar).Text))
        {
            ((InputView)_viewIncasare.EntryIncasareValoareNumerar).Text = "0.00";
        }
        if (!VerificaValoareIncasare(((InputView)_viewIncasare.EntryIncasareValoareCard).Text))
        {
            ((InputView)_viewIncasare.EntryIncasareValoareCard).Text = "0.00";
        }
        if (!VerificaValoareIncasare(((InputView)_viewIncasare.EntryIncasareValoareBonuri).Text))
        {
            ((InputView)_viewIncasare.EntryIncasareValoareBonuri).Text = "0.00";
        }
        if (!VerificaValoareIncasare(((InputView)_viewIncasare.EntryIncasareValoareCEC).Text))
        {
            ((InputView)_viewIncasare.EntryIncasareValoareCEC).Text = "0.00";
        }
        // Commas become dots and parsing uses the invariant culture, so "30,50" and "30.50" both
        // read as 30.50. Example: cash 50.00 plus card 30,50 plus 0.00 plus 0.00 gives 80.50.
        decimal num = Convert.ToDecimal(((InputView)_viewIncasare.EntryIncasareValoareNumerar).Text.Replace(",", "."), CultureInfo.InvariantCulture) + Convert.ToDecimal(((InputView)_viewIncasare.EntryIncasareValoareCard).Text.Replace(",", "."), CultureInfo.InvariantCulture) + Convert.ToDecimal(((InputView)_viewIncasare.EntryIncasareValoareBonuri).Text.Replace(",", "."), CultureInfo.InvariantCulture) + Convert.ToDecimal(((InputView)_viewIncasare.EntryIncasareValoareCEC).Text.Replace(",", "."), CultureInfo.InvariantCulture);
        _viewIncasare.LabelIncasareTotalIncasat.Text = num.ToString("0.00");
        // The change is collected minus due: with 80.50 collected and 75.00 due it shows 5.50, and
        // a negative value means the client has not paid enough. The focused entry is then
        // rewritten with two decimals, so "7" becomes "7.00".
        _viewIncasare.LabelIncasareRestClient.Text = (num - Convert.ToDecimal(_viewIncasare.LabelIncasareTotalDePlata.Text.Replace(",", "."), CultureInfo.InvariantCulture)).ToString("0.00");
        ((InputView)sender).Text = Convert.ToDecimal(((InputView)sender).Text.Replace(",", "."), CultureInfo.InvariantCulture).ToString("0.00");
    }

    /// <summary>
    /// Selects cash as the single payment mode and puts the whole order total into the cash entry.
    /// </summary>
    private void buttonIncasare_SetNumerar_Clicked(object sender, EventArgs e)
    {
        // The "Saga" colour with white text marks the active mode; the other three buttons go back
        // to light gray with black text.
        _viewIncasare.ButtonIncasareSetNumerar.Background = Global.TryGetColor("Saga");
        _viewIncasare.ButtonIncasareSetNumerar.TextColor = Colors.White;
        _viewIncasare.ButtonIncasareSetCard.Background = Colors.LightGray;
        _viewIncasare.ButtonIncasareSetCard.TextColor = Colors.Black;
        _viewIncasare.ButtonIncasareSetCEC.Background = Colors.LightGray;
        _viewIncasare.ButtonIncasareSetCEC.TextColor = Colors.Black;
        _viewIncasare.ButtonIncasareSetBonuri.Background = Colors.LightGray;
        _viewIncasare.ButtonIncasareSetBonuri.TextColor = Colors.Black;
        ((InputView)_viewIncasare.EntryIncasareValoareNumerar).Text = Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"]).ToString("0.00");
        ((InputView)_viewIncasare.EntryIncasareValoareBonuri).Text = (((InputView)_viewIncasare.EntryIncasareValoareCEC).Text = "0.00");
        ((InputView)_viewIncasare.EntryIncasareValoareCard).Text = (((InputView)_viewIncasare.EntryIncasareValoareCEC).Text = "0.00");
        // Only the cash entry is non-zero here, so the amount collected equals it, and the change
        // is usually 0.00 when the amount due matches the order total.
        _viewIncasare.LabelIncasareTotalIncasat.Text = Convert.ToDecimal(((InputView)_viewIncasare.EntryIncasareValoareNumerar).Text.Replace(",", "."), CultureInfo.InvariantCulture).ToString("0.00");
        _viewIncasare.LabelIncasareRestClient.Text = (Convert.ToDecimal(_viewIncasare.LabelIncasareTotalIncasat.Text.Replace(",", "."), CultureInfo.InvariantCulture) - Convert.ToDecimal(_viewIncasare.LabelIncasareTotalDePlata.Text.Replace(",", "."), CultureInfo.InvariantCulture)).ToString("0.00");
    }

    /// <summary>
    /// The date buttons only move focus to their pickers so the user can choose a date.
    /// </summary>
    private void buttonIstoricMasa_DataFinala_Clicked(object sender, EventArgs e)
    {
        _viewIstoricMasa.DatepickerIstoricMasaDataFinala.Focus();
    }

    private void buttonIstoricMasa_DataInitiala_Clicked(object sender, EventArgs e)
    {
        _viewIstoricMasa.DatepickerIstoricMasaDataInitiala.Focus();
    }

    /// <summary>
    /// Same pattern as cash, with the order total going into the card entry.
    /// </summary>
    private void buttonIncasare_SetCard_Clicked(object sender, EventArgs e)
    {
        _viewIncasare.ButtonIncasareSetNumerar.Background = Colors.LightGray;
        _viewIncasare.ButtonIncasareSetNumerar.TextColor = Colors.Black;
        _viewIncasare.ButtonIncasareSetCard.Background = Global.TryGetColor("Saga");
        _viewIncasare.ButtonIncasareSetCard.TextColor = Colors.White;
        _viewIncasare.ButtonIncasareSetCEC.Background = Colors.LightGray;
        _viewIncasare.ButtonIncasareSetCEC.TextColor = Colors.Black;
        _viewIncasare.ButtonIncasareSetBonuri.Background = Colors.LightGray;
        _viewIncasare.ButtonIncasareSetBonuri.TextColor = Colors.Black;
        ((InputView)_viewIncasare.EntryIncasareValoareCard).Text = Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"].ToString().Replace(",", "."), CultureInfo.InvariantCulture).ToString("0.00");
        ((InputView)_viewIncasare.EntryIncasareValoareNumerar).Text = (((InputView)_viewIncasare.EntryIncasareValoareBonuri).Text = (((InputView)_viewIncasare.EntryIncasareValoareCEC).Text = "0.00"));
        // The amount collected is the card value alone, because the other entries were just
        // zeroed.
        _viewIncasare.LabelIncasareTotalIncasat.Text = Convert.ToDecimal(((InputView)_viewIncasare.EntryIncasareValoareCard).Text.Replace(",", "."), CultureInfo.InvariantCulture).ToString("0.00");
        _viewIncasare.LabelIncasareRestClient.Text = (Convert.ToDecimal(_viewIncasare.LabelIncasareTotalIncasat.Text.Replace(",", "."), CultureInfo.InvariantCulture) - Convert.ToDecimal(_viewIncasare.LabelIncasareTotalDePlata.Text.Replace(",", "."), CultureInfo.InvariantCulture)).ToString("0.00");
    }

    /// <summary>
    /// Same pattern for vouchers: the total goes into the voucher entry and the other three are
    /// zeroed.
    /// </summary>
    private void buttonIncasare_SetBonuri_Clicked(object sender, EventArgs e)
    {
        _viewIncasare.ButtonIncasareSetNumerar.Background = Colors.LightGray;
        _viewIncasare.ButtonIncasareSetNumerar.TextColor = Colors.Black;
        _viewIncasare.ButtonIncasareSetCard.Background = Colors.LightGray;
        _viewIncasare.ButtonIncasareSetCard.TextColor = Colors.Black;
        _viewIncasare.ButtonIncasareSetCEC.Background = Colors.LightGray;
        _viewIncasare.ButtonIncasareSetCEC.TextColor = Colors.Black;
        _viewIncasare.ButtonIncasareSetBonuri.Background = Global.TryGetColor("Saga");
        _viewIncasare.ButtonIncasareSetBonuri.TextColor = Colors.White;
        ((InputView)_viewIncasare.EntryIncasareValoareBonuri).Text = Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"].ToString().Replace(",", "."), CultureInfo.InvariantCulture).ToString("0.00");
        ((InputView)_viewIncasare.EntryIncasareValoareNumerar).Text = (((InputView)_viewIncasare.EntryIncasareValoareCard).Text = (((InputView)_viewIncasare.EntryIncasareValoareCEC).Text = "0.00"));
        _viewIncasare.LabelIncasareTotalIncasat.Text = Convert.ToDecimal(((InputView)_viewIncasare.EntryIncasareValoareBonuri).Text.Replace(",", "."), CultureInfo.InvariantCulture).ToString("0.00");
        _viewIncasare.LabelIncasareRestClient.Text = (Convert.ToDecimal(_viewIncasare.LabelIncasareTotalIncasat.Text.Replace(",", "."), CultureInfo.InvariantCulture) - Convert.ToDecimal(_viewIncasare.LabelIncasareTotalDePlata.Text.Replace(",", "."), CultureInfo.InvariantCulture)).ToString("0.00");
    }

    /// <summary>
    /// Same pattern for CEC: the total goes into the CEC entry and cash, card and vouchers are
    /// zeroed.
    /// </summary>
    private void buttonIncasare_SetCEC_Clicked(object sender, EventArgs e)
    {
        _viewIncasare.ButtonIncasareSetNumerar.Background = Colors.LightGray;
        _viewIncasare.ButtonIncasareSetNumerar.TextColor = Colors.Black;
        _viewIncasare.ButtonIncasareSetCard.Background = Colors.LightGray;
        _viewIncasare.ButtonIncasareSetCard.TextColor = Colors.Black;
        _viewIncasare.ButtonIncasareSetCEC.Background = Global.TryGetColor("Saga");
        _viewIncasare.ButtonIncasareSetCEC.TextColor = Colors.White;
        _viewIncasare.ButtonIncasareSetBonuri.Background = Colors.LightGray;
        _viewIncasare.ButtonIncasareSetBonuri.TextColor = Colors.Black;
        ((InputView)_viewIncasare.EntryIncasareValoareCEC).Text = Convert.ToDecimal(DatabaseCacheMasa.DtComenziMasa.Rows[IndexComandaSelectata]["total"].ToString().Replace(",", "."), CultureInfo.InvariantCulture).ToString("0.00");
        ((InputView)_viewIncasare.EntryIncasareValoareNumerar).Text = (((InputView)_viewIncasare.EntryIncasareValoareCard).Text = (((InputView)_viewIncasare.EntryIncasareValoareBonuri).Text = "0.00"));
        _viewIncasare.LabelIncasareTotalIncasat.Text = Convert.ToDecimal(((InputView)_viewIncasare.EntryIncasareValoareCEC).Text.Replace(",", "."), CultureInfo.InvariantCulture).ToString("0.00");
        _viewIncasare.LabelIncasareRestClient.Text = (Convert.ToDecimal(_viewIncasare.LabelIncasareTotalIncasat.Text.Replace(",", "."), CultureInfo.InvariantCulture) - Convert.ToDecimal(_viewIncasare.LabelIncasareTotalDePlata.Text.Replace(",", "."), CultureInfo.InvariantCulture)).ToString("0.00");
    }

    /// <summary>
    /// Without a connection the handler returns without a message and the panel is left as it is.
    /// </summary>
    private async void buttonIncasareAccepta_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
        {
            return;
        }
        _viewIncasare.ActivityIndicatorIncasare.IsVisible = true;
        // The short delay yields to the UI so the activity indicator is drawn before the payment
        // work starts.
        await Task.Delay(10);
        try
        {
            await FinalizeazaIncasarea();
            // A refused payment has shown its message and leaves the order uncashed; the
            // panel stays open so the amounts can be corrected.
            if (!comandaIncasata) { _viewIncasare.ActivityIndicatorIncasare.IsVisible = false; return; }
        }
        catch (Exception ex)
        {
            // Any exception is shown with its full error text, the indicator is hidden and the
            // page stays open, so the payment can be tried again.
            await this.ShowPopupAsyncEx("A aparut o eroare la incasarea comenzii!" +Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
            _viewIncasare.ActivityIndicatorIncasare.IsVisible = false;
            return;
        }
        _viewIncasare.ActivityIndicatorIncasare.IsVisible = false;
        // The page is left only after the order has been cashed.
        await Navigation.PopAsync();
    }
    /// <summary>
    /// Follows the same flow as the accept handler, then prints the receipt before leaving the
    /// page.
    /// </summary>
    private async void buttonIncasareAcceptaTipareste_Clicked(object sender, EventArgs e)
    {
        if (!Global.IsConnectionAvailable())
        {
            return;
        }
        _viewIncasare.ActivityIndicatorIncasare.IsVisible = true;
        await Task.Delay(10);
        try
        {
            await FinalizeazaIncasarea();
            if (!comandaIncasata) { _viewIncasare.ActivityIndicatorIncasare.IsVisible = false; return; }
        }
        catch (Exception ex)
        {
            await this.ShowPopupAsyncEx("A aparut o eroare la incasarea comenzii cu tiparire!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept, "Eroare");
            _viewIncasare.ActivityIndicatorIncasare.IsVisible = false;
            return;
        }
        // Printing runs only after the order has been cashed and sits outside the try, so an
        // exception from TiparesteBon is not caught by this handler's catch.
        await TiparesteBon();
        _viewIncasare.ActivityIndicatorIncasare.IsVisible = false;
        await Navigation.PopAsync();
    }

    private async Task OperatiiSpeciale_Discount()
    {
        
    }
}
