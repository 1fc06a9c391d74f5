/*
 * Plain field container grouping an ID, DataRow list, time, status strings, a Grid and a
 * StackLayout.
 */
using System.Data;

namespace RentaRia.Pages;
public class CardComanda
{
    public int ID = -1;
    public List<DataRow> drArticole = new List<DataRow>();
    public DateTime ora = new DateTime(1900, 1, 1);
    public string[] ArticoleStatus;
    public Grid GridBon;
    public StackLayout VerticalSlice;
}
