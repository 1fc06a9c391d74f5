/*
 * Shows two date-range reports, an order summary and a list of payments, and rebuilds their row
 * views each time the page appears or a date changes. SetupUI runs once from the constructor: it
 * picks the phone or tablet layout, scales the tablet headers, and connects the date pickers of
 * that layout to one shared handler. The handler and OnAppearing both call AfiseazaDate, which
 * covers the table while loading. AfiseazaDate clears every list, picks a report from ModTabel,
 * and reads that report's rows off the UI thread through IncarcaSituatieComenzi or
 * IncarcaIncasari. Back on the UI thread it adds one row view per record and then a totals line.
 */
using System;
using System.Linq;
using System.Data;
using System.Numerics;

using FirebirdSql.Data.FirebirdClient;
using RentaRia.Classes;

using Path = Microsoft.Maui.Controls.Shapes.Path;

namespace RentaRia.Pages;

public partial class Page_Rapoarte : ContentPage
{
    /// <summary>
    /// Cache for dtOspatari; it stays null until that property is first read.
    /// </summary>
    DataTable _dataOspatari;
    DataTable _dataMese;

    /// <summary>
    /// SetupUI must run after InitializeComponent, because it reads and changes the controls that
    /// the XAML creates.
    /// </summary>
    public Page_Rapoarte()
    {
        InitializeComponent();
        SetupUI();
    }

    /// <summary>
    /// Sets up the layout once per page instance; the FontSize lines multiply the current value, so
    /// running this again would scale the fonts a second time.
    /// </summary>
    private void SetupUI()
    {
        Title = "Rapoarte";

        // The phone layout lives in gridPhoneLayout with its own date pickers, so the tablet
        // pickers, tabs, tables and total are hidden rather than resized.
        if (Global.IsPhone)
        {
            gridPhoneLayout.IsVisible = true;
            gridPhoneLayout.IsEnabled = true;
            
            datepickerDataInitiala.IsVisible = false;
            datepickerDataFinala.IsVisible = false;
            buttonSituatieComenzi.IsVisible = false;
            buttonIncasari.IsVisible = false;
            gridTabelSituatieComenzi.IsVisible = false;
            gridTabelIncasari.IsVisible = false;

            gridTotal.IsVisible = false;

            labelDataInitiala.IsVisible = false;
            labelDataFinala.IsVisible = false;

            // Both phone pickers use the same handler, which tells them apart by sender.
            datepickerDataInitiala_Phone.DateSelected += (s, e) => datepickerIstoricMasaData_DateSelected(s, e);
            datepickerDataFinala_Phone.DateSelected += (s, e) => datepickerIstoricMasaData_DateSelected(s, e);
        }
        else
        {
            gridTabelIncasari.IsVisible = false;

            // Every tablet size is a base value times UIMultiplierWidth or UIMultiplierHeight,
            // times SizeMultiplier; for example, with multipliers 1.5 and 1, a base width of 150
            // becomes 225.
            rowdefTabelSituatieComenzi01.Height = 20 * Global.UIMultiplierHeight * Global.SizeMultiplier;
            rowdefTabelIncasari01.Height = 20 * Global.UIMultiplierHeight * Global.SizeMultiplier;

            buttonSituatieComenzi.BackgroundColor = Colors.DarkGray;
            buttonIncasari.BackgroundColor = Colors.LightGray;

            // Both tablet pickers start on today and cannot go past it, so the first load covers
            // only today.
            DateTime dtTodayDate = DateTime.Now.Date;

            datepickerDataInitiala.MaximumDate = dtTodayDate;
            datepickerDataInitiala.Date = dtTodayDate;

            // The end picker cannot go before the start date; the handler keeps this rule up to
            // date when either date changes.
            datepickerDataFinala.MinimumDate = datepickerDataInitiala.Date;
            datepickerDataFinala.MaximumDate = dtTodayDate;
            datepickerDataFinala.Date = dtTodayDate;

            // The handler is attached after the dates are set here, so these first assignments do
            // not start a reload from the constructor.
            datepickerDataInitiala.DateSelected += (s, e) => datepickerIstoricMasaData_DateSelected(s, e);
            datepickerDataFinala.DateSelected += (s, e) => datepickerIstoricMasaData_DateSelected(s, e);

            #region Headers Grid Situatie Comenzi

            coldefTableSCHeader01.Width = 150 * Global.UIMultiplierWidth * Global.SizeMultiplier;
            coldefTableSCHeader02.Width = 90 * Global.UIMultiplierWidth * Global.SizeMultiplier;
            coldefTableSCHeader03.Width = 110 * Global.UIMultiplierWidth * Global.SizeMultiplier;
            coldefTableSCHeader04.Width = 125 * Global.UIMultiplierWidth * Global.SizeMultiplier;
            coldefTableSCHeader06.Width = 80 * Global.UIMultiplierWidth * Global.SizeMultiplier;
            coldefTableSCHeader07.Width = 155 * Global.UIMultiplierWidth * Global.SizeMultiplier;
            coldefTableSCHeader08.Width = 155 * Global.UIMultiplierWidth * Global.SizeMultiplier;
            coldefTableSCHeader09.Width = 155 * Global.UIMultiplierWidth * Global.SizeMultiplier;
            coldefTableSCHeader10.Width = 155 * Global.UIMultiplierWidth * Global.SizeMultiplier;

            // All headers share the same top margin and negative bottom margin; only the first
            // column also gets a left inset.
            labelSCHeader01.Margin = new Thickness(5 * Global.UIMultiplierWidth * Global.SizeMultiplier, 5 * Global.UIMultiplierHeight * Global.SizeMultiplier, 0, -3 * Global.UIMultiplierHeight * Global.SizeMultiplier);
            labelSCHeader02.Margin = new Thickness(0, 5 * Global.UIMultiplierHeight * Global.SizeMultiplier, 0, -3 * Global.UIMultiplierHeight * Global.SizeMultiplier);
            labelSCHeader03.Margin = new Thickness(0, 5 * Global.UIMultiplierHeight * Global.SizeMultiplier, 0, -3 * Global.UIMultiplierHeight * Global.SizeMultiplier);
            labelSCHeader04.Margin = new Thickness(0, 5 * Global.UIMultiplierHeight * Global.SizeMultiplier, 0, -3 * Global.UIMultiplierHeight * Global.SizeMultiplier);
            labelSCHeader05.Margin = new Thickness(0, 5 * Global.UIMultiplierHeight * Global.SizeMultiplier, 0, -3 * Global.UIMultiplierHeight * Global.SizeMultiplier);
            labelSCHeader06.Margin = new Thickness(0, 5 * Global.UIMultiplierHeight * Global.SizeMultiplier, 0, -3 * Global.UIMultiplierHeight * Global.SizeMultiplier);
            labelSCHeader07.Margin = new Thickness(0, 5 * Global.UIMultiplierHeight * Global.SizeMultiplier, 0, -3 * Global.UIMultiplierHeight * Global.SizeMultiplier);
            labelSCHeader08.Margin = new Thickness(0, 5 * Global.UIMultiplierHeight * Global.SizeMultiplier, 0, -3 * Global.UIMultiplierHeight * Global.SizeMultiplier);
            labelSCHeader09.Margin = new Thickness(0, 5 * Global.UIMultiplierHeight * Global.SizeMultiplier, 0, -3 * Global.UIMultiplierHeight * Global.SizeMultiplier);
            labelSCHeader10.Margin = new Thickness(0, 5 * Global.UIMultiplierHeight * Global.SizeMultiplier, 0, -3 * Global.UIMultiplierHeight * Global.SizeMultiplier);

            // Each header keeps the font size set in the XAML, multiplied by the same width factor
            // that is used for the column widths.
            labelSCHeader01.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;
            labelSCHeader02.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;
            labelSCHeader03.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;
            labelSCHeader04.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;
            labelSCHeader05.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;
            labelSCHeader06.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;
            labelSCHeader07.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;
            labelSCHeader08.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;
            labelSCHeader09.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;
            labelSCHeader10.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;

            #endregion

            #region Headers Grid Incasari

            // Column widths for the payments table use the same base-times-multiplier rule as the
            // order table.
            coldefTableIHeader01.Width = 100 * Global.UIMultiplierWidth * Global.SizeMultiplier;
            coldefTableIHeader02.Width = 120 * Global.UIMultiplierWidth * Global.SizeMultiplier;
            coldefTableIHeader03.Width = 150 * Global.UIMultiplierWidth * Global.SizeMultiplier;
            coldefTableIHeader04.Width = 140 * Global.UIMultiplierWidth * Global.SizeMultiplier;
            coldefTableIHeader05.Width = 150 * Global.UIMultiplierWidth * Global.SizeMultiplier;
            coldefTableIHeader06.Width = 140 * Global.UIMultiplierWidth;

            labelIHeader01.Margin = new Thickness(5 * Global.UIMultiplierWidth * Global.SizeMultiplier, 5 * Global.UIMultiplierHeight * Global.SizeMultiplier, 0, -3 * Global.UIMultiplierHeight * Global.SizeMultiplier);
            labelIHeader02.Margin = new Thickness(0, 5 * Global.UIMultiplierHeight * Global.SizeMultiplier, 0, -3 * Global.UIMultiplierHeight * Global.SizeMultiplier);
            labelIHeader03.Margin = new Thickness(0, 5 * Global.UIMultiplierHeight * Global.SizeMultiplier, 0, -3 * Global.UIMultiplierHeight * Global.SizeMultiplier);
            labelIHeader04.Margin = new Thickness(0, 5 * Global.UIMultiplierHeight * Global.SizeMultiplier, 0, -3 * Global.UIMultiplierHeight * Global.SizeMultiplier);
            labelIHeader05.Margin = new Thickness(0, 5 * Global.UIMultiplierHeight * Global.SizeMultiplier, 0, -3 * Global.UIMultiplierHeight * Global.SizeMultiplier);
            labelIHeader06.Margin = new Thickness(0, 5 * Global.UIMultiplierHeight * Global.SizeMultiplier, 0, -3 * Global.UIMultiplierHeight * Global.SizeMultiplier);
            labelIHeader07.Margin = new Thickness(0, 5 * Global.UIMultiplierHeight * Global.SizeMultiplier, 0, -3 * Global.UIMultiplierHeight * Global.SizeMultiplier);

            labelIHeader01.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;
            labelIHeader02.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;
            labelIHeader03.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;
            labelIHeader04.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;
            labelIHeader05.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;
            labelIHeader06.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;
            labelIHeader07.FontSize *= Global.UIMultiplierWidth * Global.SizeMultiplier;

            #endregion
        }

    }

    /// <summary>
    /// The cover grid hides the table while AfiseazaDate clears and refills it, and it is removed
    /// once the await finishes.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        
        gridCoverTabel.IsVisible = true;
        await AfiseazaDate();
        gridCoverTabel.IsVisible = false;
    }

    #region Data Members

    /// <summary>
    /// Lazily loads the waiter table through Global.IncarcaDateOspatari; an empty table is not
    /// kept, so it is reloaded on the next read.
    /// </summary>
    private DataTable dtOspatari
    {
        get
        {
            if (_dataOspatari != null && _dataOspatari.Rows.Count > 0)
                return _dataOspatari;

            _dataOspatari = Global.IncarcaDateOspatari();

            return _dataOspatari;
        }
    }

    /// <summary>
    /// Same caching rule as dtOspatari, reading the "mese" table through Global.GetDataTable.
    /// </summary>
    private DataTable dtMese
    {
        get
        {
            if (_dataMese != null && _dataMese.Rows.Count > 0)
                return _dataMese;

            _dataMese = Global.GetDataTable("mese");

            return _dataMese;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Runs the order-summary stored procedure for the selected range and returns its result set as
    /// a new DataTable; it is called from a Task.Run worker in AfiseazaDate.
    /// </summary>
    private DataTable IncarcaSituatieComenzi()
    {
        DataTable dtComenzi = new DataTable();

        FbCommand cmd = Global.GetCommand();

        // stored procedure
        cmd.CommandText = "Citeste_SituatieComenzi";
        cmd.CommandType = CommandType.StoredProcedure;
        if (!Global.IsPhone)
        {
            cmd.Parameters.Add("@param_data_i", FbDbType.TimeStamp).Value = datepickerDataInitiala.Date;
            // The end bound is the day after the chosen end date, so that whole day is included.
            // For example, if start and end are both day D, the range runs from D at 00:00 to D+1
            // at 00:00.
            cmd.Parameters.Add("@param_data_sf", FbDbType.TimeStamp).Value = datepickerDataFinala.Date.Value.AddDays(1);
        }
        else
        {
            cmd.Parameters.Add("@param_data_i", FbDbType.TimeStamp).Value = datepickerDataInitiala_Phone.Date;
            cmd.Parameters.Add("@param_data_sf", FbDbType.TimeStamp).Value = datepickerDataFinala_Phone.Date.Value.AddDays(1);
        }
        // Only the two dates vary between calls; every filter parameter below gets a fixed value
        // each time.
        cmd.Parameters.Add("@param_cod_ospatar", FbDbType.Integer).Value = -1;
        cmd.Parameters.Add("@param_cod_gestiune", FbDbType.VarChar).Value = string.Empty;
        cmd.Parameters.Add("@param_cod_articol", FbDbType.VarChar).Value = string.Empty;
        cmd.Parameters.Add("@param_cod_tip", FbDbType.VarChar).Value = string.Empty;
        cmd.Parameters.Add("@param_cod_masa", FbDbType.Integer).Value = -1;
        cmd.Parameters.Add("@param_cod_locatie", FbDbType.Integer).Value = -1;
        cmd.Parameters.Add("@param_cod_grupa", FbDbType.VarChar).Value = string.Empty;
        cmd.Parameters.Add("@param_cod_agent", FbDbType.VarChar).Value = string.Empty;
        cmd.Parameters.Add("@param_cod_client", FbDbType.VarChar).Value = string.Empty;
        FbDataAdapter da = new FbDataAdapter();
        da.SelectCommand = cmd;
        // The table starts with no columns, so Add lets Fill build them from the result set.
        da.MissingSchemaAction = MissingSchemaAction.Add;
        // With this off, the filled rows stay in the Added state instead of being marked
        // unchanged.
        da.AcceptChangesDuringFill = false;
        da.Fill(dtComenzi);
        Functions.CloseConnection(cmd);

        return dtComenzi;
    }

    /// <summary>
    /// Reads every payment whose data value falls in the half-open range from the start date up to
    /// the day after the end date, using the same pickers as IncarcaSituatieComenzi.
    /// </summary>
    private DataTable IncarcaIncasari()
    {
        DataTable dtIncasari = new DataTable();

        FbCommand cmd = Global.GetCommand();

        // The upper bound uses a strict less-than while the parameter is the end date plus one
        // day, so payments on the end date itself are kept.
        cmd.CommandText = "SELECT * from comenzi_incasari where data >= @data_i and data < @data_sf";
        if (!Global.IsPhone)
        {
            cmd.Parameters.Add("@data_i", FbDbType.Date).Value = datepickerDataInitiala.Date;
            cmd.Parameters.Add("@data_sf", FbDbType.Date).Value = datepickerDataFinala.Date.Value.AddDays(1);
        }
        else
        {
            cmd.Parameters.Add("@data_i", FbDbType.Date).Value = datepickerDataInitiala_Phone.Date;
            cmd.Parameters.Add("@data_sf", FbDbType.Date).Value = datepickerDataFinala_Phone.Date.Value.AddDays(1);
        }
        FbDataAdapter da = new FbDataAdapter();
        da.SelectCommand = cmd;
        da.MissingSchemaAction = MissingSchemaAction.Add;
        da.AcceptChangesDuringFill = false;
        da.Fill(dtIncasari);
        Functions.CloseConnection(cmd);

        return dtIncasari;
    }

    #endregion

    #region Events

    /// <summary>
    /// Shared DateSelected handler for both layouts: it tightens the other picker's limit so that
    /// start never passes end, then reloads the current report.
    /// </summary>
    private async void datepickerIstoricMasaData_DateSelected(object sender, EventArgs e)
    {
        if (!Global.IsPhone)
        {
            // Choosing a start moves the end picker's minimum up to it; choosing an end moves the
            // start picker's maximum down to it.
            if (sender == datepickerDataInitiala)
                datepickerDataFinala.MinimumDate = datepickerDataInitiala.Date;
            else
                datepickerDataInitiala.MaximumDate = datepickerDataFinala.Date;

            gridCoverTabel.IsVisible = true;
            await AfiseazaDate();
            gridCoverTabel.IsVisible = false;

            // Focus is released only after the reload has finished.
            datepickerDataFinala.Unfocus();
            datepickerDataInitiala.Unfocus();
        }
        else
        {
            // The phone branch also handles an end date earlier than the start date, which it
            // passes on to the start picker instead of loading a reversed range.
            if (sender == datepickerDataInitiala_Phone)
                datepickerDataFinala_Phone.MinimumDate = datepickerDataInitiala_Phone.Date;
            else if (datepickerDataInitiala_Phone.Date > datepickerDataFinala_Phone.Date)
            {
                // The start date is corrected to the end date, and its own DateSelected reloads the data.
                datepickerDataInitiala_Phone.MaximumDate = datepickerDataFinala_Phone.Date;
                return;
            }
            else
                datepickerDataInitiala_Phone.MaximumDate = datepickerDataFinala_Phone.Date;

            // The phone layout has its own cover grid, shown only while the reload runs.
            gridCoverTabel_Phone.IsVisible = true;
            await AfiseazaDate();
            gridCoverTabel_Phone.IsVisible = false;
        }
    }

    /// <summary>
    /// Rebuilds the visible report. The lists of both layouts and the total are cleared first, so
    /// switching report or device layout leaves no stale rows behind.
    /// </summary>
    private async Task AfiseazaDate()
    {
        stacklayoutSituatieComenzi.Children.Clear();
        stacklayoutSituatieComenzi_Tableta.Children.Clear();

        stacklayoutIncasari.Children.Clear();
        stacklayoutIncasari_Tableta.Children.Clear();
        
        gridTotal.Children.Clear();

        // Only the report selected by ModTabel is loaded; the other report's lists stay empty
        // after the clear above.
        if (ModTabel == ModRapoarte.SituatieComenzi)
        {
            // The try covers the database read and building the row views. If it catches an
            // error, it shows the popup and returns before the totals line is added, so gridTotal
            // stays empty instead of showing a total for a partial table.
            try
            {
                // The database read runs on a worker thread, and the await resumes on the UI
                // thread, where the row views are built.
                DataTable dtComenzi = await Task.Run(() =>
                {
                    DataTable data = IncarcaSituatieComenzi();
                    return data;
                });

                if (dtComenzi.Rows.Count > 0)
                {
                    for (int i = 0; i < dtComenzi.Rows.Count; i++)
                    {
                        if (!Global.IsPhone)
                        {
                            // Each row view gets its index in the result and its DataRow as
                            // attached properties, so later code can find the record behind a
                            // view.
                            var gridSC = GetGridSituatieComenzi_Tableta(dtComenzi.Rows[i]);
                            gridSC.SetValue(AttachedProperties.ListPositionProperty, i);
                            gridSC.SetValue(AttachedProperties.DataRowProperty, dtComenzi.Rows[i]);
                            
                            stacklayoutSituatieComenzi_Tableta.Add(gridSC);
                        }
                        else
                        {
                            var gridSC = GetGridSituatieComenzi(dtComenzi.Rows[i]);
                            gridSC.SetValue(AttachedProperties.ListPositionProperty, i);
                            gridSC.SetValue(AttachedProperties.DataRowProperty, dtComenzi.Rows[i]);
                            
                            stacklayoutSituatieComenzi.Add(gridSC);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await RentaRia.Classes.Extensions.ShowPopupAsyncEx(this, "A aparut o eroare la afisarea comenzilor din perioada selectata!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept);
                return;
            }

            #region Total

            // Reached only after every row view has been added without error.
            gridTotal.Add(GetGridTotalSC());

            #endregion
        }
        // The payments branch follows the same steps as the order branch: read off the UI thread,
        // one view per row for the current layout, and a popup with an early return on error.
        if (ModTabel == ModRapoarte.Incasari)
        {
            try
            {
                DataTable dtComenzi = await Task.Run(() =>
                {
                    DataTable data = IncarcaIncasari();
                    return data;
                });

                if (dtComenzi.Rows.Count > 0)
                {
                    for (int i = 0; i < dtComenzi.Rows.Count; i++)
                    {
                        if (!Global.IsPhone)
                        {
                            var gridI = GetGridIncasari_Tableta(dtComenzi.Rows[i]);
                            gridI.SetValue(AttachedProperties.ListPositionProperty, i);
                            gridI.SetValue(AttachedProperties.DataRowProperty, dtComenzi.Rows[i]);

                            stacklayoutIncasari_Tableta.Add(gridI);
                        }
                        else
                        {
                            var gridI = GetGridIncasari(dtComenzi.Rows[i]);
                            gridI.SetValue(AttachedProperties.ListPositionProperty, i);
                            gridI.SetValue(AttachedProperties.DataRowProperty, dtComenzi.Rows[i]);

                            stacklayoutIncasari.Add(gridI);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await RentaRia.Classes.Extensions.ShowPopupAsyncEx(this, "A aparut o eroare la afisarea comenzilor din perioada selectata!" + Environment.NewLine + Global.GetFullErrorMessage(ex), EDialogButtons.Accept);
                return;
            }

            #region Total

            // As in the order branch, this totals line is added only when no exception was caught
            // above.
            gridTotal.Add(GetGridTotalI());

            #endregion
        }
    }

    #endregion
}
