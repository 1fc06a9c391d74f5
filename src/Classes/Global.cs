/*
 * Holds the app-wide static state for a table-service client that works against a Firebird
 * database, such as the current table, order, serving area, paging values and screen-scaling
 * factors. Connection settings like the server address and install folder are cached in static
 * fields and backed by SecureStorage. GetFirebirdConnection builds every default connection from
 * those settings, so they must be stored before any query runs. The loaders below create a new
 * connection on each call and fill a DataTable through an FbDataAdapter. The remaining helpers
 * cover AES encryption, page counting, bool parsing, error text and stock lookup.
 */
using System.Data;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using CommunityToolkit.Maui.Views;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using RentaRia.Pages;
using Plugin.Connectivity;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Graphics;

namespace RentaRia.Classes;

public static class Global
{
	public static int SpatiuServireSelectat { get; set; } = 1;
	public static string MasaSelectataNume { get; set; } = "";
	public static string SpatiuServireSelectatNume { get; set; } = "";

	public static int NumarMesePerRand { get; set; } = 4;
	public static int NumarArticolePerRand { get; set; } = 5;
	static bool _sSettingsDefaultMeseViewModeDefault = false;
	public static float SizeMultiplier { get; set; } = 1.9f;
	public const string EncryptedKey = @"YOUR_AES_KEY_16B";

	public static bool ShowedUpdateWindowOnStartup = false;

	public static bool AllowNegativeStock = false;

	/// <summary>
	/// Recomputed on each read, under the app's private data folder.
	/// </summary>
	public static string ErrorsFilePath
	{
		get
		{
			// Path.Combine inserts the platform's own separator, so this works on every target.
			return Path.Combine(FileSystem.Current.AppDataDirectory, "LastError.txt");
		}
	}

	public static string IdComanda { get; set; }

	// The order to open first: the newest of the tapped table's open orders, which lead IdComanda.
	public static string IdComandaSelectata => IdComanda?.Split(',')[0].Trim();

	/// <summary>
	/// Chooses which threshold set the two UI multiplier methods use.
	/// </summary>
	public static bool IsPhone { get; set; }

	public static float UIMultiplierWidth { get; set; }
	public static float UIMultiplierHeight { get; set; }

	public static double ScreenWidth { get; set; }
	public static double ScreenHeight { get; set; }

	public static double ScreenDensity { get; set; }

	/// <summary>
	/// Written by CalculeazaNumarPagini and derived from NumarArticolePagina.
	/// </summary>
	public static int NumarPagini { get; set; }

	public static string CodMasaCurenta { get; set; }

	public static int PaginaArticoleSelectata { get; set; } = 0;

	/// <summary>
	/// Page size read by CalculeazaNumarPagini.
	/// </summary>
	public static int NumarArticolePagina { get; set; } = 35;

	public static int NumarPaginiClienti { get; set; }

	/// <summary>
	/// Page size read by CalculeazaNumarPaginiClienti.
	/// </summary>
	public static int NumarClientiPagina { get; set; } = 50;

	public static int PaginaClientiSelectata { get; set; } = 0;

	#region Connectivity Settings

	private static ISettings _sAppSettings
	{
		get { return CrossSettings.Current; }
	}

	/// <summary>
	/// The settings below share one pattern. A static field caches the value, its getter loads it
	/// from SecureStorage under the matching key while the cache counts as empty, and its setter
	/// writes both the store and the cache.
	/// </summary>
	private static string _sSettingsIPAdressDefault = string.Empty;
	private static string _sSettingsDatabasePathDefault = string.Empty;
	private static bool _sSettingsShowedPhoneWarningDefault = false;
	private static EModOperare _sSettingsModOperareSalvatDefault = EModOperare.Restaurant;
	private static string _sSettingsDefaultGestiuneMonitorizareDefault = string.Empty;
	private static string _sSettingsDefaultModMonitorizareDefault = string.Empty;
	private static string _sSettingsDefaultSpatiuServireDefault = string.Empty;

	private static string _sSettingsIPAdressKey = "ipadress_key";
	private static string _sSettingsDatabasePathKey = "databasepath_key";
	private static string _sSettingsShowedPhoneWarningKey = "showedphonewarning_key";
	private static string _sSettingsModOperareSalvatKey = "modoperaresalvat_key";
	private static string _sSettingsDefaultGestiuneMonitorizareKey = "defaultGestiuneMonitorizare_Key";
	private static string _sSettingsDefaultModMonitorizareKey = "defaultModMonitorizare_Key";
	private static string _sSettingsDefaulSpatiuServireKey = "defaultSpatiuServire_Key";
	private static string _sSettingsDefaultMeseViewModeKey = "defaultMeseViewMode_Key";

	/// <summary>
	/// Server host used as the Firebird DataSource by the parameterless GetFirebirdConnection.
	/// </summary>
	public static string IPAdress
	{
		get
		{
			if (_sSettingsIPAdressDefault.IsNullOrEmpty())
				_sSettingsIPAdressDefault = GetConnectivityInfo(_sSettingsIPAdressKey);

			return _sSettingsIPAdressDefault;
		}
		set
		{
			// Storage is written only when the value changes. The cache is updated either way.
			if(_sSettingsIPAdressDefault != value)
				SetConnectivityInfo(_sSettingsIPAdressKey, value);

			_sSettingsIPAdressDefault = value;
		}
	}

	/// <summary>
	/// Install folder under which GetDatabasePath appends Data and data.fdb.
	/// </summary>
	public static string PubLinePath
	{
		get
		{
			if (_sSettingsDatabasePathDefault.IsNullOrEmpty())
				_sSettingsDatabasePathDefault = GetConnectivityInfo(_sSettingsDatabasePathKey);

			return _sSettingsDatabasePathDefault;
		}
		set
		{
			SetConnectivityInfo(_sSettingsDatabasePathKey, value);

			_sSettingsDatabasePathDefault = value;
		}
	}

	/// <summary>
	/// With no argument or an empty one, the stored PubLinePath is used. Otherwise trailing
	/// backslashes are stripped first, so "D:\App\" and "D:\App" both end in Data and then
	/// data.fdb.
	/// </summary>
	public static string GetDatabasePath(string? publinePath = null)
	{
		if (publinePath == null || publinePath == "")
			return Path.Combine(PubLinePath, "Data", "data.fdb");

		return Path.Combine(publinePath.TrimEnd('\\'), "Data", "data.fdb");
	}

	public static bool ShowedPhoneWarning
	{
		get
		{
			if (_sSettingsShowedPhoneWarningDefault.IsNullOrEmpty())
				_sSettingsShowedPhoneWarningDefault = Convert.ToBoolean(GetConnectivityInfo(_sSettingsShowedPhoneWarningKey));

			return _sSettingsShowedPhoneWarningDefault;
		}
		set
		{
			SetConnectivityInfo(_sSettingsShowedPhoneWarningKey, value);

			_sSettingsShowedPhoneWarningDefault = value;
		}
	}
	
	public static EModOperare ModOperare
	{
		get
		{
			// An unset key passes null to Enum.Parse, which throws. A stored name that matches no
			// member also throws. In both cases the catch returns Restaurant.
			try
			{
				if (_sSettingsModOperareSalvatDefault.IsNullOrEmpty())
					_sSettingsModOperareSalvatDefault = (EModOperare)Enum.Parse(typeof(EModOperare), GetConnectivityInfo(_sSettingsModOperareSalvatKey));

				return _sSettingsModOperareSalvatDefault;
			}
			catch
			{
				return EModOperare.Restaurant;
			}
		}
		set
		{
			// Stored by member name so that Enum.Parse in the getter can read it back.
			SetConnectivityInfo(_sSettingsModOperareSalvatKey, value.ToString());	

			_sSettingsModOperareSalvatDefault = value;
		}
	}

	public static string DefaultGestiuneMonitorizare
	{
		get
		{
			if (_sSettingsDefaultGestiuneMonitorizareDefault.IsNullOrEmpty())
				_sSettingsDefaultGestiuneMonitorizareDefault = GetConnectivityInfo(_sSettingsDefaultGestiuneMonitorizareKey);

			return _sSettingsDefaultGestiuneMonitorizareDefault;
		}
		set
		{
			SetConnectivityInfo(_sSettingsDefaultGestiuneMonitorizareKey, value);
			_sSettingsDefaultGestiuneMonitorizareDefault = value;
		}
	}

	public static string DefaultModMonitorizare
	{
		get
		{
			if (_sSettingsDefaultModMonitorizareDefault.IsNullOrEmpty())
				_sSettingsDefaultModMonitorizareDefault = GetConnectivityInfo(_sSettingsDefaultModMonitorizareKey);

			return _sSettingsDefaultModMonitorizareDefault;
		}
		set
		{
			SetConnectivityInfo(_sSettingsDefaultModMonitorizareKey, value);
			_sSettingsDefaultModMonitorizareDefault = value;
		}
	}

	public static string DefaultSpatiuServire
	{
		get
		{
			if (_sSettingsDefaultSpatiuServireDefault.IsNullOrEmpty())
				_sSettingsDefaultSpatiuServireDefault = GetConnectivityInfo(_sSettingsDefaulSpatiuServireKey);

			return _sSettingsDefaultSpatiuServireDefault;
		}
		set
		{
			SetConnectivityInfo(_sSettingsDefaulSpatiuServireKey, value);
			_sSettingsDefaultSpatiuServireDefault = value;
		}
	}
	
	public static bool DefaultMeseViewMode
	{
		get
		{
			if (_sSettingsDefaultMeseViewModeDefault.IsNullOrEmpty())
				_sSettingsDefaultMeseViewModeDefault = Convert.ToBoolean(GetConnectivityInfo(_sSettingsDefaultMeseViewModeKey));

			return _sSettingsDefaultMeseViewModeDefault;
		}
		set
		{
			SetConnectivityInfo(_sSettingsDefaultMeseViewModeKey, value);

			_sSettingsDefaultMeseViewModeDefault = value;
		}
	}
	
	
	public static string GetConnectivityInfo(string key)
	{
		// Blocks the calling thread until the SecureStorage read completes. It returns null when
		// the key was never written.
		return SecureStorage.Default.GetAsync(key).Result;
	}

	/// <summary>
	/// The method is async void, so callers go on before the write finishes. The property setters
	/// update their cache right away, which means reads in the same session still see the new
	/// value.
	/// </summary>
	public static async void SetConnectivityInfo(string key, object value)
	{
		 await SecureStorage.Default.SetAsync(key, value.ToString());
	}

	#endregion

	private static string? _currentVersion = null;
	public static string CurrentVersion
	{
		get
		{
			if (_currentVersion == null)
				_currentVersion = AppInfo.Current.Version.Major + "." + AppInfo.Current.Version.Minor + "." + AppInfo.Current.Version.Build + ".0";

			return _currentVersion;
		}
	}

	public static string GetFirebirdConnectionString(string ip, string databasePath)
	{
		// Uses dialect 3 on port 3060 with pooling of up to 100 connections. ConnectionTimeout is
		// 2 seconds, and the timeout methods below read that value.
		var fbConnectionString = new FbConnectionStringBuilder()
		{
			DataSource = ip,
			Database = databasePath,
			UserID = "sysdba",
			Password = "YOUR_DB_PASSWORD",
			Dialect = 3,
			Pooling = true,
			ReturnRecordsAffected = true,
			MinPoolSize = 0,
			MaxPoolSize = 100,
			Port = 3060,
			ConnectionTimeout = 2
		};

		return fbConnectionString.ToString();
	}
	public static FbConnection GetFirebirdConnection(string ip, string dataBasePath)
	{
		FbConnection fbConnection = new FbConnection(GetFirebirdConnectionString(ip, dataBasePath));
		return fbConnection;
	}

	/// <summary>
	/// Default connection built from the stored IPAdress and the database file under PubLinePath.
	/// It is created but not opened.
	/// </summary>
	public static FbConnection GetFirebirdConnection()
	{
		var fbConnection = GetFirebirdConnection(IPAdress, GetDatabasePath());
		return fbConnection;
	}

	/// <summary>
	/// Opens and closes the connection on a worker task and waits at most ConnectionTimeout
	/// seconds, or 5 seconds if that is 0. It returns null on success, or the exception on failure
	/// or timeout. An exception raised inside the task reaches the catch as an AggregateException
	/// from Wait.
	/// </summary>
	public static Exception? TestConnection(FbConnection fbConnection)
	{
		try
		{
			var task = Task.Run(() =>
			{
				fbConnection.OpenConnection();
				fbConnection.CloseConnection();
			});

			// On timeout the worker task keeps running. Only the wait gives up.
			if (task.Wait(TimeSpan.FromSeconds(fbConnection.ConnectionTimeout > 0 ? fbConnection.ConnectionTimeout : 5)))
				return null;
			else
				throw new Exception("Conexiune esuata!");
		}
		catch (Exception ex)
		{
			return ex;
		}
	}

	[Obsolete("E time consuming si nenecesara!")]
	public static bool IsConnectionAvailable()
	{
		// Always reports true without checking anything.
		return true;
	}

	/// <summary>
	/// Each call yields a command on a brand-new connection that has not been opened yet.
	/// </summary>
	public static FbCommand GetCommand()
	{
		var fbConnection = GetFirebirdConnection();
		return fbConnection.CreateCommand();
	}

	/// <summary>
	/// Returns at once for a null or already-open connection. On failure it shows the error in a
	/// popup and then replaces the main page with the settings page on the UI thread. Because the
	/// method is async void, callers cannot await that outcome.
	/// </summary>
	public static async void OpenConnectionEx(FbConnection fbConnection)
	{
		if (fbConnection == null)
			return;

		if (fbConnection.State == ConnectionState.Open)
			return;

		var ex = fbConnection.OpenConnectionWithTimeout();
		if (ex != null)
		{
			await Extensions.ShowPopupAsyncEx(Application.Current.MainPage, "A aparut o eroare de conectare la baza de date!" + Environment.NewLine +
				Global.GetFullErrorMessage(ex), EDialogButtons.Accept);

			MainThread.BeginInvokeOnMainThread(() =>
			{
				Application.Current.MainPage = new NavigationPage(new Page_Setari());

				return;
			});
		}
	}

	/// <summary>
	/// Same timed wait as TestConnection, but the connection is left open on success.
	/// </summary>
	public static Exception? OpenConnectionWithTimeout(this FbConnection fbConnection)
	{
		try
		{
			var task = Task.Run(() =>
			{
				fbConnection.OpenConnection();
			});

			if (task.Wait(TimeSpan.FromSeconds(fbConnection.ConnectionTimeout > 0 ? fbConnection.ConnectionTimeout : 5)))
				return null;
			else
				throw new Exception("Conexiune esuata!");
		}
		catch (Exception ex)
		{
			return ex;
		}
	}

	/// <summary>
	/// Asks the GetNextValue stored procedure for the next number of field camp in table tabela,
	/// optionally filtered by conditie. The scalar result is parsed as an int, so a null or
	/// non-numeric result throws.
	/// </summary>
	public static int GetNextID(string camp, string tabela, string conditie = "")
	{
		var command = GetCommand();
		command.CommandText = "GetNextValue";
		command.CommandType = CommandType.StoredProcedure;

		command.Parameters.Add("@cod", FbDbType.VarChar).Value = camp;
		command.Parameters.Add("@tabela", FbDbType.VarChar).Value = tabela;
		command.Parameters.Add("@conditie", FbDbType.VarChar).Value = conditie;

		command.OpenConnection();
		object result = command.ExecuteScalar();
		command.CloseConnection();

		return int.Parse(result.ToString());
	}

	public static string EncryptStringAES(string clearText, string key)
	{
		// The IV is a fixed block of 16 bytes.
		byte[] iv = new byte[16];
		byte[] array;

		using (Aes aes = Aes.Create())
		{
			// The key's UTF-8 bytes must number 16, 24 or 32, or AES rejects the assignment.
			aes.Key = Encoding.UTF8.GetBytes(key);
			aes.IV = iv;

			ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

			using (MemoryStream memoryStream = new MemoryStream())
			{
				using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
				{
					// Disposing the writer closes the CryptoStream, which writes the final padded
					// block. That is why ToArray is read only after this using ends.
					using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
					{
						streamWriter.Write(clearText);
					}

					array = memoryStream.ToArray();
				}
			}
		}

		return Convert.ToBase64String(array);
	}

	public static DataTable GetDataTable(string tableName)
	{
		DataTable dt = new DataTable();

		// The name is pasted into the SQL text, so only identifiers are allowed: a letter or
		// underscore, then letters, digits, _ or $. For example, "articole" passes, while "a;b",
		// an empty string and null throw ArgumentException.
		if (!Regex.IsMatch(tableName ?? "", @"^[A-Za-z_][A-Za-z0-9_$]*$"))
			throw new ArgumentException("Nume de tabela invalid!", nameof(tableName));

		var cmd = GetFirebirdConnection().CreateCommand();
		cmd.CommandText = @"SELECT * FROM " + tableName;

		// AcceptChangesDuringFill false leaves every loaded row in the Added state.
		// MissingSchemaAction.Add creates the columns from the result set.
		FbDataAdapter adapter = new FbDataAdapter
		{
			SelectCommand = cmd,
			MissingSchemaAction = MissingSchemaAction.Add,
			AcceptChangesDuringFill = false
		};

		adapter.Fill(dt);

		return dt;
	}

	public static DataTable GetComenziMasa()
	{
		var command = GetCommand();
		// Picks the current table's orders in state 'D'.
		command.CommandText = "SELECT * from comenzi where cod_masa = @cod_masa and stare_comanda = @stare_comanda";

		// When IdComanda holds ids, orders with those ids are also included unless their state is
		// 'A'. For example, "12, 15," becomes @id0,@id1 with values 12 and 15. Because AND binds
		// tighter than OR, the result is the table's 'D' orders plus the listed non-'A' orders.
		if ((IdComanda ?? "-1") != "-1")
		{
			var iduri = IdComanda.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
			var parametri = new List<string>();
			for (int i = 0; i < iduri.Length; i++)
			{
				parametri.Add("@id" + i);
				command.Parameters.Add("@id" + i, FbDbType.VarChar).Value = iduri[i];
			}

			command.CommandText += " OR (id IN (" + string.Join(",", parametri) + ") AND stare_comanda != 'A')";
		}

		command.Parameters.Add("@cod_masa", FbDbType.Integer).Value = CodMasaCurenta;
		command.Parameters.Add("@stare_comanda", FbDbType.Char).Value = 'D';

		FbDataAdapter adapter = new FbDataAdapter(command);
		DataTable dtComenziMasa = new DataTable();
		adapter.Fill(dtComenziMasa);
		command.CloseConnection();

		// The primary key on ID lets callers look rows up by order id.
		dtComenziMasa.PrimaryKey = new DataColumn[] { dtComenziMasa.Columns["ID"] };

		return dtComenziMasa;
	}

	public static DataTable IncarcaDateClienti()
	{
		DataTable dt = new DataTable();

		var cmd = GetCommand();
		cmd.CommandText = @"SELECT * from clienti";

		FbDataAdapter adapter = new FbDataAdapter
		{
			SelectCommand = cmd,
			MissingSchemaAction = MissingSchemaAction.Add,
			AcceptChangesDuringFill = false
		};

		adapter.Fill(dt);

		cmd.CloseConnection();

		// The primary key on COD allows lookups by client code.
		dt.PrimaryKey = new DataColumn[] { dt.Columns["COD"] };

		return dt;
	}

	public static DataTable IncarcaDateConfig()
	{
		DataTable dt = new DataTable();

		var fbConnection = GetFirebirdConnection();

		FbCommand query = fbConnection.CreateCommand();
		query.CommandText = @"SELECT * from config";

		FbDataAdapter adapter = new FbDataAdapter(query);
		adapter.Fill(dt);

		query.CloseConnection();

		return dt;
	}

	/// <summary>
	/// Lists tables through the GetMeseLocatie procedure for the selected serving area and the
	/// logged-in waiter code. On error the popup is started without awaiting it, and whatever rows
	/// were filled are returned, possibly none.
	/// </summary>
	public static DataTable IncarcaDateMese()
	{
		DataTable dt = new DataTable();

		FbCommand SelectCommand = GetCommand();
		SelectCommand.CommandText = "GetMeseLocatie";
		SelectCommand.Parameters.Add("@cod_locatie", FbDbType.Integer).Value = SpatiuServireSelectat;
		SelectCommand.Parameters.Add("@cod_ospatar", FbDbType.Integer).Value = User.Cod;

		SelectCommand.CommandType = CommandType.StoredProcedure;

		try
		{
			FbDataAdapter adapter = new FbDataAdapter(SelectCommand);

			adapter.AcceptChangesDuringFill = false;
			adapter.MissingSchemaAction = MissingSchemaAction.Add;

			// BeginLoadData pauses notifications and constraint checks while the fill runs.
			// EndLoadData turns them back on.
			dt.BeginLoadData();
			adapter.Fill(dt);
			dt.EndLoadData();
		}
		catch (Exception ex)
		{
			Functions.ShowPopupAsyncEx("A aparut o eroare de conectare la baza de date!" + Environment.NewLine +
				Global.GetFullErrorMessage(ex), EDialogButtons.Accept);
		}

		return dt;
	}

	public static DataTable IncarcaDateMeseOspatari()
	{
		DataTable dt = new DataTable();

		var cmd = GetCommand();
		cmd.CommandText = @"SELECT * from mese_ospatari";

		FbDataAdapter adapter = new FbDataAdapter
		{
			SelectCommand = cmd,
			MissingSchemaAction = MissingSchemaAction.Add,
			AcceptChangesDuringFill = false
		};

		adapter.Fill(dt);

		cmd.CloseConnection();
		return dt;
	}

	/// <summary>
	/// Same procedure, but for a given serving area and waiter code 0. There are no Added-state or
	/// schema settings here, so the rows come back accepted.
	/// </summary>
	public static DataTable IncarcaDateMese(int spatiuServire)
	{
		DataTable dt = new DataTable();

		FbCommand SelectCommand = GetCommand();
		SelectCommand.CommandText = "GetMeseLocatie";
		SelectCommand.Parameters.Add("@cod_locatie", FbDbType.Integer).Value = spatiuServire;
		SelectCommand.Parameters.Add("@cod_ospatar", FbDbType.Integer).Value = 0;
		SelectCommand.CommandType = CommandType.StoredProcedure;

		try
		{
			FbDataAdapter adapter = new FbDataAdapter(SelectCommand);

			adapter.Fill(dt);
		}
		catch (Exception ex)
		{
			Functions.ShowPopupAsyncEx("A aparut o eroare de conectare la baza de date!" + Environment.NewLine +
				Global.GetFullErrorMessage(ex), EDialogButtons.Accept);
		}

		return dt;
	}

	public static DataTable IncarcaDateArticoleGrupe()
	{
		DataTable dt = new DataTable();

		var cmd = GetCommand();
		cmd.CommandText = @"SELECT * from articole_grupe";

		FbDataAdapter adapter = new FbDataAdapter
		{
			SelectCommand = cmd,
			MissingSchemaAction = MissingSchemaAction.Add,
			AcceptChangesDuringFill = false
		};

		adapter.Fill(dt);

		cmd.CloseConnection();

		return dt;
	}

	public static DataTable IncarcaDateGestiuni()
	{
		DataTable dt = new DataTable();

		var cmd = GetCommand();
		cmd.CommandText = @"SELECT * from gestiuni_setari";

		FbDataAdapter adapter = new FbDataAdapter
		{
			SelectCommand = cmd,
			MissingSchemaAction = MissingSchemaAction.Add,
			AcceptChangesDuringFill = false
		};

		adapter.Fill(dt);

		cmd.CloseConnection();

		return dt;
	}

	public static DataTable IncarcaDateOspatariGrupe()
	{
		DataTable dt = new DataTable();

		var cmd = GetCommand();
		cmd.CommandText = @"SELECT * from ospatari_grupe";

		FbDataAdapter adapter = new FbDataAdapter
		{
			SelectCommand = cmd,
			MissingSchemaAction = MissingSchemaAction.Add,
			AcceptChangesDuringFill = false
		};

		adapter.Fill(dt);

		cmd.CloseConnection();

		return dt;
	}
	
	public static DataTable IncarcaDateOspatariGestiuni()
	{
		DataTable dt = new DataTable();

		var cmd = GetCommand();
		cmd.CommandText = @"SELECT * from ospatari_gestiuni";

		FbDataAdapter adapter = new FbDataAdapter
		{
			SelectCommand = cmd,
			MissingSchemaAction = MissingSchemaAction.Add,
			AcceptChangesDuringFill = false
		};

		adapter.Fill(dt);

		cmd.CloseConnection();

		return dt;
	}
	

	public static DataTable IncarcaDateGrupeSpecificatii()
	{
		DataTable dt = new DataTable();

		var cmd = GetCommand();
		cmd.CommandText = @"SELECT * from grupe_specificatii";

		FbDataAdapter adapter = new FbDataAdapter
		{
			SelectCommand = cmd,
			MissingSchemaAction = MissingSchemaAction.Add,
			AcceptChangesDuringFill = false
		};

		adapter.Fill(dt);

		cmd.CloseConnection();

		return dt;
	}

	public static DataTable IncarcaDateOspatari()
	{
		DataTable dt = new DataTable();

		var cmd = GetCommand();
		cmd.CommandText = @"SELECT * from ospatari";

		FbDataAdapter adapter = new FbDataAdapter
		{
			SelectCommand = cmd,
			MissingSchemaAction = MissingSchemaAction.Add,
			AcceptChangesDuringFill = false
		};

		adapter.Fill(dt);

		cmd.CloseConnection();

		return dt;
	}

	public static DataTable IncarcaDateOspatariDrepturi()
	{
		DataTable dt = new DataTable();

		var cmd = GetCommand();
		cmd.CommandText = @"SELECT * from ospatari_drepturi";

		FbDataAdapter adapter = new FbDataAdapter
		{
			SelectCommand = cmd,
			MissingSchemaAction = MissingSchemaAction.Add,
			AcceptChangesDuringFill = false
		};

		adapter.Fill(dt);

		cmd.CloseConnection();

		return dt;
	}

	/// <summary>
	/// Picks a width scale from screen-size thresholds and divides it by the density. Tablets use
	/// the 2400/1900/1100 cut-offs and phones use 1200/900/750. For example, a 2000-wide tablet at
	/// density 2 gives 1.55/2 = 0.775. Widths between the lowest cut-off and the middle one keep 1.
	/// A density of 0 gives infinity rather than an exception.
	/// </summary>
	public static float CalculateUIWIdthMultiplier(double density, double screenWidth)
	{
		float x = 1;

		if (!IsPhone)
		{
			if (screenWidth > 2400)
			{
				x = 2.0f;
			}
			else if (screenWidth > 1900)
			{
				x = 1.55f;
			}
			else if (screenWidth < 1100)
			{
				x = .85f;
			}
		}
		else
		{
			if (screenWidth > 1200)
			{
				x = 2.0f;
			}
			else if (screenWidth > 900)
			{
				x = 1.55f;
			}
			else if (screenWidth < 750)
			{
				x = .85f;
			}
		}

		return x / (float)density;
	}

	/// <summary>
	/// The height thresholds are the reverse of the width ones: 1200/900/750 for tablets and
	/// 2400/1900/1100 for phones. For example, a phone 2000 high at density 3 gives 1.55/3, about
	/// 0.517.
	/// </summary>
	public static float CalculateUIHeightMultiplier(double density, double screenHeight)
	{
		float x = 1;

		if (!IsPhone)
		{
			if (screenHeight > 1200)
			{
				x = 2.0f;
			}
			else if (screenHeight > 900)
			{
				x = 1.55f;
			}
			else if (screenHeight < 750)
			{
				x = .85f;
			}
		}
		else
		{
			if (screenHeight > 2400)
			{
				x = 2.0f;
			}
			else if (screenHeight > 1900)
			{
				x = 1.55f;
			}
			else if (screenHeight < 1100)
			{
				x = .85f;
			}
		}

		return x / (float)density;
	}

	/// <summary>
	/// Ceiling division with a minimum of one page. With 35 per page, 70 rows give 2 pages, 71 rows
	/// give 3, and 0 rows give 1.
	/// </summary>
	public static void CalculeazaNumarPagini(DataTable dt)
	{
		NumarPagini = dt.Rows.Count / NumarArticolePagina;
		if (dt.Rows.Count - (NumarPagini * NumarArticolePagina) > 0)
		{
			NumarPagini++;
		}
		
		if (dt.Rows.Count <= NumarArticolePagina)
		{
			NumarPagini = 1;
		}
	}

	/// <summary>
	/// Same rule with 50 clients per page. For example, 120 rows give 2 full pages and one partial
	/// page, so 3 pages.
	/// </summary>
	public static void CalculeazaNumarPaginiClienti(DataTable dt)
	{
		NumarPaginiClienti = dt.Rows.Count / NumarClientiPagina;
		if (dt.Rows.Count - (NumarPaginiClienti * NumarClientiPagina) > 0)
			NumarPaginiClienti++;

		if (dt.Rows.Count <= NumarClientiPagina)
			NumarPaginiClienti = 1;
	}

	public static bool ParseBoolObject(this object obj)
	{
		if(obj == null)
		{
			return false;
		}

		// Accepts "true" and "da" in any letter case and exactly "1". Anything else is false,
		// including " 1" or "yes".
		if(obj.ToString().ToLower() == "true" 
			|| obj.ToString() == "1" 
			|| obj.ToString().ToLower() == "da")
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Joins the outer message and each inner message with newlines. An inner message is skipped if
	/// the outer text already contains it or it is already listed. For example, outer "Open failed:
	/// timeout" with inner "timeout" gives a single line.
	/// </summary>
	public static string GetFullErrorMessage(Exception ex)
	{
		var messages = new List<string>();
		messages.Add(ex.Message);

		Exception innerException = ex.InnerException;
		while (innerException != null)
		{
			if (!ex.Message.Contains(innerException.Message) && !messages.Contains(innerException.Message))
				messages.Add(innerException.Message);

			innerException = innerException.InnerException;
		}

		var result = string.Join(Environment.NewLine, messages);

		return result;
	}

	public static Color? TryGetColor(string key)
	{
		// Only application-level resources are searched. The result is null when the key is
		// missing or the value is not a Color.
		Application.Current.Resources.TryGetValue(key, out var styleResource);
		return styleResource as Color;
	}

	/// <summary>
	/// Returns a two-item list: the stock at index 0 and the temporary stock at index 1. Only
	/// articles whose management unit has no ospatari_gestiuni row for waiter code 0 are matched.
	/// </summary>
	public static List<decimal> GetStocArticol(string cod_articol, string cod_gestiune)
	{
		var cmd = Global.GetCommand();
		cmd.CommandText = "SELECT a.stoc as stoc FROM articole a LEFT JOIN ospatari_gestiuni og on a.cod_gestiune = og.cod_gestiune AND og.cod_ospatar=0 WHERE (og.cod_gestiune is null) AND a.cod=@cod_articol AND a.cod_gestiune=@cod_gestiune";
		cmd.Parameters.Add("@cod_articol", FbDbType.VarChar).Value = cod_articol;
		cmd.Parameters.Add("@cod_gestiune", FbDbType.VarChar).Value = cod_gestiune;

		decimal stocRaport = 0;
		decimal stocTemporar = 0;

		try
		{
			cmd.OpenConnection();
			// With no matching row, ExecuteScalar gives null and the cast throws. The empty catch
			// then leaves the value at 0.
			stocRaport = (decimal)cmd.ExecuteScalar();
			cmd.CloseConnection();
		}
		catch
		{
		}

		// The same command and parameters are reused, and only the text changes. Coalesce turns a
		// null stoc_tmp into 0, so only a missing row falls through to the catch.
		cmd.CommandText = "SELECT coalesce(a.stoc_tmp,0) as stoc_tmp FROM articole a LEFT JOIN ospatari_gestiuni og on a.cod_gestiune = og.cod_gestiune AND og.cod_ospatar=0 WHERE (og.cod_gestiune is null) AND a.cod=@cod_articol AND a.cod_gestiune=@cod_gestiune";

		try
		{
			cmd.OpenConnection();
			stocTemporar = (decimal)cmd.ExecuteScalar();
			cmd.CloseConnection();
		}
		catch
		{
		}

		List<decimal> retVal = new List<decimal>();

		retVal.Add(stocRaport);
		retVal.Add(stocTemporar);

		return retVal;
	}
}
