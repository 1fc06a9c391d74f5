using System.Data;
using RentaRia.Classes;

// The app keeps static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RentaRia.Tests;

/// <summary>Rules the jobs rest on, called directly.</summary>
public class RulesTests
{
    [Fact]
    public void IsNullOrEmpty_treats_unread_settings_as_empty()
    {
        // The settings getters read SecureStorage again only while the cached value is "empty".
        Assert.True(Functions.IsNullOrEmpty(null));
        Assert.True(Functions.IsNullOrEmpty(DBNull.Value));
        Assert.True(Functions.IsNullOrEmpty(""));
        Assert.True(false.IsNullOrEmpty());
        Assert.True(EModOperare.Restaurant.IsNullOrEmpty());
        Assert.False(true.IsNullOrEmpty());
        Assert.False(EModOperare.MonitorizareComenzi.IsNullOrEmpty());
        Assert.False(" ".IsNullOrEmpty());
    }

    [Theory]
    [InlineData(0, 1)]
    [InlineData(36, 2)]
    [InlineData(70, 2)]
    public void CalculeazaNumarPagini_counts_partial_pages(int articole, int pagini)
    {
        var dt = new DataTable();
        dt.Columns.Add("cod");
        for (int i = 0; i < articole; i++)
            dt.Rows.Add(i.ToString());

        Global.CalculeazaNumarPagini(dt);

        Assert.Equal(pagini, Global.NumarPagini);
    }
}
