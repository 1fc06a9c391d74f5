/*
 * An Entry subclass carrying a NoUnderline flag, on by default, and a white Background field.
 */
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
using RentaRia.CustomControls;


namespace RentaRia.CustomControls
{
    class NoUnderlineEntry : Entry
    {
        public bool NoUnderline { get; set; } = true;
        public Color Background = Colors.White; 
    }
}
