/*
 * Adds a private three-member enumeration to the partial page class.
 */
using Microsoft.Maui.Dispatching;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using RentaRia.Classes;
using System.Threading.Channels;
using System.Xml.Serialization;

namespace RentaRia.Pages;

public partial class Page_Bucatarie : ContentPage
{
    /// <summary>
    /// Members take default values 0, 1 and 2 in declared order.
    /// </summary>
    private enum EMods : int
    {
        Comenzi,
        Articole,
        Bonuri
    }
}
