/*
 * Chooses between two report modes with explicit values 1 and 2, so the default value 0 matches
 * neither member.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using RentaRia.Classes;
using Microsoft.Maui.Controls.PlatformConfiguration;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Controls.Shapes;

namespace RentaRia.Pages
{
    internal enum ModRapoarte
    {
        SituatieComenzi = 1,
        Incasari = 2
    }
}
