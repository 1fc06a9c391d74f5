/*
 * Starts the host on a phone with a fresh data folder and points the app's globals at the local
 * database, then checks its connection test, next-id lookup and loading of group 2's tables
 * against values read straight from the database.
 */
using System.Data;
using RentaRia.Classes;
using RentaRia.Host;

namespace RentaRia.Tests;

/// <summary>The database stand-in serves the app's own data access.</summary>
public class DatabaseTests
{
    [Fact]
    public void The_app_reads_the_database_stand_in()
    {
        using var driver = Driver.Start(false, Directory.CreateTempSubdirectory("rentaria-").FullName);
        Global.IPAdress = "127.0.0.1";
        Global.PubLinePath = HostSession.InstallFolder;

        Assert.Null(Global.TestConnection(Global.GetFirebirdConnection()));

        int maxId = Convert.ToInt32(HostSession.Scalar("select coalesce(max(id), 0) from comenzi"));
        // The expected next id is the current maximum plus one, or 1 on an empty table.
        Assert.Equal(maxId + 1, Global.GetNextID("id", "comenzi"));
        Assert.Equal(1, Global.GetNextID("id", "comenzi", "cod_masa = -5"));

        var mese = Global.IncarcaDateMese(2);
        Assert.Equal(["Terasa 1", "Terasa 2", "Terasa 3", "Terasa 4"], mese.AsEnumerable().Select(r => r["denumire"].ToString()!.Trim()));
        Assert.All(mese.AsEnumerable(), r => Assert.Equal("-1", r["id_comanda"].ToString()!.Trim()));
    }
}
