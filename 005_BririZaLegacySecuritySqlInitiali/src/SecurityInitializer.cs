/*
 * Loads module activation flags and per-user access rights from a SQL Server database into a
 * SecurityModule, with a synchronous and an asynchronous path that mirror each other step for
 * step. Initialize replaces SecurityModule, activates each module row from the activation query,
 * and then loads the financial structure into _financialStructure. SetUser records the current
 * user and loads property security and then finance-unit security. The finance-unit load needs the
 * structure built during Initialize, so Initialize must run before SetUser. Each query runs on its
 * own connection, which is opened and closed inside that one loader.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Threading.Tasks;
using BririZa.Legacy.Security.Mellemregning;
using BririZa.Legacy.Security.Model;

namespace BririZa.Legacy.Security.SqlInitializer;

public class SecurityInitializer
{
    /// <summary>
    /// Stays empty when a constructor gets a blank connection string; every public method checks
    /// for that and then returns without doing anything.
    /// </summary>
    private readonly string _connectionString = string.Empty;
    /// <summary>
    /// Built by LoadFinancialStructure and read later by the finance-unit loaders when they apply a
    /// user's rights.
    /// </summary>
    private MellemregningsStruktur _financialStructure;
    /// <summary>
    /// Holds the name of the last user whose rights were loaded, so a repeated SetUser call with
    /// the same name can be skipped and ReLoad knows whom to reload.
    /// </summary>
    private string _currentUser = string.Empty;

    public SecurityModule SecurityModule { get; set; }

    /// <summary>
    /// With a blank connection string the constructor returns early, so SecurityModule is not
    /// created here and later calls do nothing.
    /// </summary>
    public SecurityInitializer(string connectionString, bool initialize = true)
    {
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            return;
        }

        _connectionString = connectionString;
        if (initialize)
        {
            Initialize();
        }
    }

    /// <summary>
    /// The user name is applied only when initialize is true; with initialize false it is dropped
    /// and SetUser has to be called later.
    /// </summary>
    public SecurityInitializer(string connectionString, string userName, bool initialize = true)
    {
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            return;
        }

        _connectionString = connectionString;
        if (initialize)
        {
            Initialize();
            // _currentUser is still empty at this point, so any non-blank name gets past the
            // same-user check even though forced is false.
            SetUser(userName, false);
        }
    }

    /// <summary>
    /// Opdater alle sikkerheder, som aktivering af moduler og bruger relateret sikkerhed
    /// </summary>
    public void ReLoad()
    {
        // Initialize creates a fresh SecurityModule without user rights, so SetUser has to be
        // forced here; without forced the unchanged name would be skipped. If no user was ever
        // set, only module activations are reloaded.
        Initialize();
        SetUser(_currentUser, true);
    }

    /// <summary>
    /// Opdater alle sikkerheder, som aktivering af moduler og bruger relateret sikkerhed
    /// </summary>
    public async Task ReLoadAsync()
    {
        await InitializeAsync();
        await SetUserAsync(_currentUser, true);
    }

    /// <summary>
    /// Load all securities for a user
    /// </summary>
    public void SetUser(string userName, bool forced = false)
    {
        if (string.IsNullOrWhiteSpace(_connectionString))
        {
            return;
        }
        if (string.IsNullOrWhiteSpace(userName))
        {
            return;
        }

        // The comparison ignores case, so calling SetUser("abc") after SetUser("ABC") without
        // forced changes nothing, and the earlier spelling stays stored.
        if (userName.Equals(_currentUser, StringComparison.InvariantCultureIgnoreCase) && forced == false)
        {
            return;
        }

        // Stored before loading because both loaders build their SQL from _currentUser.
        _currentUser = userName;

        // Both loaders read SecurityModule, and the finance-unit loader also reads
        // _financialStructure, so Initialize must have run first.
        LoadPropertySecurityForUser();
        LoadFinanceUnitSecurityForUser();
    }

    /// <summary>
    /// Load all securities for a user, async version
    /// </summary>
    public async Task SetUserAsync(string userName, bool forced = false)
    {
        if (string.IsNullOrWhiteSpace(_connectionString))
        {
            return;
        }


        if (string.IsNullOrWhiteSpace(userName))
        {
            return;
        }



        if (userName.Equals(_currentUser, StringComparison.InvariantCultureIgnoreCase) && forced == false)
        {
            return;
        }

        _currentUser = userName;

        await LoadPropertySecurityForUserAsync();
        await LoadFinanceUnitSecurityForUserAsync();
    }

    /// <summary>
    /// Load security for user and module registration
    /// </summary>
    public void Initialize(string userName)
    {
        // Forced so that the user's rights are loaded into the new SecurityModule even when the
        // name matches the current user.
        Initialize();
        SetUser(userName, true);
    }

    /// <summary>
    /// Only load module info
    /// </summary>
    public void Initialize()
    {
        if (string.IsNullOrWhiteSpace(_connectionString))
        {
            return;
        }

        // Replacing the module discards all earlier activations and user rights, which is why
        // callers reload the user afterwards.
        SecurityModule = new SecurityModule();
        using (var myConnection = new SqlConnection(_connectionString))
        {
            myConnection.Open();
            try
            {
                using (var myCommand = new SqlCommand(SecurityModule.SecuritySql.GetActivationSql(), myConnection))
                {
                    using (var oReader = myCommand.ExecuteReader())
                    {
                        while (oReader.Read())
                        {
                            var activation = ReadSecurityActivation(oReader);
                            // Rows whose Name or IsEnabled is null come back as null and are
                            // skipped.
                            if (activation != null)
                            {
                                SecurityModule.ActivateModule(activation);
                            }
                        }
                    }
                }
            }
            finally
            {
                myConnection.Close();
            }
        }
        // Runs only after the activation connection has been closed and opens a connection of its
        // own.
        LoadFinancialStructure();
    }

    /// <summary>
    /// Load security for user and module registration
    /// </summary>
    public async Task InitializeAsync(string userName)
    {
        await InitializeAsync();
        // Forced for the same reason as in the synchronous Initialize(string) overload.
        await SetUserAsync(userName, true);
    }

    /// <summary>
    /// Only load module info
    /// </summary>
    private async Task InitializeAsync()
    {
        if (string.IsNullOrWhiteSpace(_connectionString))
        {
            return;
        }

        SecurityModule = new SecurityModule();
        using (var myConnection = new SqlConnection(_connectionString))
        {
            await myConnection.OpenAsync();
            try
            {
                using (var myCommand = new SqlCommand(SecurityModule.SecuritySql.GetActivationSql(), myConnection))
                {
                    using (var oReader = await myCommand.ExecuteReaderAsync())
                    {
                        while (await oReader.ReadAsync())
                        {
                            var activation = ReadSecurityActivation(oReader);
                            if (activation != null)
                            {
                                SecurityModule.ActivateModule(activation);
                            }
                        }
                    }
                }
            }
            finally
            {
                myConnection.Close();
            }
        }
        await LoadFinancialStructureAsync();
    }

    /// <summary>
    /// Returns defaultValue when the column holds DBNull. GetOrdinal throws if the column is not in
    /// the result set, so every name passed here must be in the query's select list.
    /// </summary>
    private static T SafeGet<T>(DbDataReader oReader, string fieldName, T defaultValue)
    {
        int index = oReader.GetOrdinal(fieldName);
        bool isNull = oReader.IsDBNull(index);
        return isNull == false ? oReader.GetFieldValue<T>(index) : defaultValue;
    }

    private SecurityActivation ReadSecurityActivation(DbDataReader oReader)
    {
        // Only rows with both columns present produce an activation; the caller drops the null
        // result.
        bool isNull = oReader.IsDBNull(oReader.GetOrdinal("Name")) || oReader.IsDBNull(oReader.GetOrdinal("IsEnabled"));
        return isNull == false ? new SecurityActivation
        {
            Name = oReader.GetString(oReader.GetOrdinal("Name")),
            IsEnabled = oReader.GetBoolean(oReader.GetOrdinal("IsEnabled"))
        } : null;
    }

    private StruktureFinansEnhed ReadStruktureFinansEnhed(DbDataReader oReader)
    {
        var result = new StruktureFinansEnhed();
        // Each property's current value on the freshly created object serves as its fallback, so a
        // null column keeps whatever default StruktureFinansEnhed sets. This method never returns
        // null.
        result.FinSelskabNr = SafeGet(oReader, "FinSelskabNr", result.FinSelskabNr);
        result.MellemregningFinSelskabNr = SafeGet(oReader, "MellemregningFinSelskabNr", result.MellemregningFinSelskabNr);
        // The flag is stored as a text code: only the exact value "J" gives true, while null
        // becomes "N" and gives false, and so does lowercase "j".
        result.FinSumSelskabNJ = SafeGet(oReader, "FinSumSelskabNJ", "N") == "J";
        result.FinKtoPlanStdId = SafeGet(oReader, "FinKtoPlanStdId", result.FinKtoPlanStdId);
        result.FinSelskabNavn = SafeGet(oReader, "FinSelskabNavn", result.FinSelskabNavn);
        result.MellemregningArtFra = SafeGet(oReader, "MellemregningArtFra", result.MellemregningArtFra);
        result.MellemregningArtTil = SafeGet(oReader, "MellemregningArtTil", result.MellemregningArtTil);
        result.FinSelskabId = SafeGet(oReader, "FinSelskabId", result.FinSelskabId);
        return result;
    }

    private SecurityItem ReadSecurityItem(DbDataReader oReader)
    {
        // Only Name and Rights decide whether the row is kept. Note the constructor argument
        // order: Rights, then Cascading, then Name.
        bool isNull = oReader.IsDBNull(oReader.GetOrdinal("Name")) || oReader.IsDBNull(oReader.GetOrdinal("Rights"));
        return isNull == false ? new SecurityItem(
            oReader.GetString(oReader.GetOrdinal("Rights")),
            oReader.GetBoolean(oReader.GetOrdinal("Cascading")),
            oReader.GetString(oReader.GetOrdinal("Name"))) : null;
    }

    private void LoadFinancialStructure()
    {
        // A new structure is created on every Initialize, and its own GetSql supplies the query
        // used to fill it.
        _financialStructure = new MellemregningsStruktur(false);
        using (var myConnection = new SqlConnection(_connectionString))
        {
            myConnection.Open();
            try
            {
                // CommandTimeout 0 lets the query run with no time limit.
                using (var myCommand = new SqlCommand(_financialStructure.GetSql(), myConnection) { CommandTimeout = 0 })
                {
                    using (var oReader = myCommand.ExecuteReader())
                    {
                        var strukturItems = new List<StruktureFinansEnhed>();
                        while (oReader.Read())
                        {
                            var item = ReadStruktureFinansEnhed(oReader);
                            if (item != null)
                            {
                                strukturItems.Add(item);
                            }
                        }
                        // Parse receives every row at once after the reader is exhausted,
                        // including when the list is empty.
                        _financialStructure.Parse(strukturItems);
                    }
                }
            }
            finally
            {
                myConnection.Close();
            }
        }
    }

    /// <summary>
    /// Applies the current user's finance-unit rights, reading the user-specific query that
    /// SecurityModule.SecuritySql builds from _currentUser.
    /// </summary>
    private void LoadFinanceUnitSecurityForUser()
    {
        using (var myConnection = new SqlConnection(_connectionString))
        {
            myConnection.Open();
            try
            {
                using (var myCommand = new SqlCommand(
                    SecurityModule.SecuritySql.GetUserFinansEnhedSecuritySql(_currentUser), myConnection) { CommandTimeout = 0 })
                {
                    using (var oReader = myCommand.ExecuteReader())
                    {
                        var secItems = new List<SecurityItem>();
                        while (oReader.Read())
                        {
                            var item = ReadSecurityItem(oReader);
                            if (item != null)
                            {
                                secItems.Add(item);
                            }
                        }
                        // The structure is passed along so the finance-unit rights can be
                        // interpreted against the company layout loaded in Initialize.
                        SecurityModule.FinansEnhedSecurity.ReadSecurity(secItems, _financialStructure);
                    }
                }
            }
            finally
            {
                myConnection.Close();
            }
        }
    }

    /// <summary>
    /// Applies the current user's property rights. This loader has no finally block; the using
    /// statement disposes the connection when the block ends.
    /// </summary>
    private void LoadPropertySecurityForUser()
    {
        using (var myConnection = new SqlConnection(_connectionString))
        {
            myConnection.Open();
            using (SqlCommand myCommand = new SqlCommand(
                SecurityModule.SecuritySql.GetUserEjendomSecuritySql(_currentUser), myConnection) { CommandTimeout = 0 })
            {
                using (var oReader = myCommand.ExecuteReader())
                {
                    var secItems = new List<SecurityItem>();
                    while (oReader.Read())
                    {
                        var item = ReadSecurityItem(oReader);
                        if (item != null)
                        {
                            secItems.Add(item);
                        }
                    }
                    // Unlike the finance-unit load, property rights are read without the financial
                    // structure.
                    SecurityModule.EjendomSecurity.ReadSecurity(secItems);
                }
            }
        }
    }

    /// <summary>
    /// Asynchronous twin of LoadFinancialStructure, with the same query, row mapping and single
    /// Parse call.
    /// </summary>
    private async Task LoadFinancialStructureAsync()
    {
        _financialStructure = new MellemregningsStruktur(false);
        using (var myConnection = new SqlConnection(_connectionString))
        {
            await myConnection.OpenAsync();
            try
            {
                using (var myCommand = new SqlCommand(_financialStructure.GetSql(), myConnection) { CommandTimeout = 0 })
                {
                    using (var oReader = await myCommand.ExecuteReaderAsync())
                    {
                        var strukturItems = new List<StruktureFinansEnhed>();
                        while (await oReader.ReadAsync())
                        {
                            var item = ReadStruktureFinansEnhed(oReader);
                            if (item != null)
                            {
                                strukturItems.Add(item);
                            }
                        }
                        _financialStructure.Parse(strukturItems);
                    }
                }
            }
            finally
            {
                myConnection.Close();
            }
        }
    }

    /// <summary>
    /// Asynchronous twin of LoadFinanceUnitSecurityForUser; the _financialStructure it uses comes
    /// from LoadFinancialStructureAsync, which InitializeAsync runs.
    /// </summary>
    private async Task LoadFinanceUnitSecurityForUserAsync()
    {
        using (var myConnection = new SqlConnection(_connectionString))
        {
            await myConnection.OpenAsync();
            try
            {
                using (var myCommand = new SqlCommand(
                    SecurityModule.SecuritySql.GetUserFinansEnhedSecuritySql(_currentUser), myConnection) { CommandTimeout = 0 })
                {
                    using (var oReader = await myCommand.ExecuteReaderAsync())
                    {
                        var secItems = new List<SecurityItem>();
                        while (await oReader.ReadAsync())
                        {
                            var item = ReadSecurityItem(oReader);
                            if (item != null)
                            {
                                secItems.Add(item);
                            }
                        }
                        SecurityModule.FinansEnhedSecurity.ReadSecurity(secItems, _financialStructure);
                    }
                }
            }
            finally
            {
                myConnection.Close();
            }
        }
    }

    /// <summary>
    /// Asynchronous twin of LoadPropertySecurityForUser; SetUserAsync awaits it before the
    /// finance-unit load, keeping the same order as the synchronous path.
    /// </summary>
    private async Task LoadPropertySecurityForUserAsync()
    {
        using (var myConnection = new SqlConnection(_connectionString))
        {
            await myConnection.OpenAsync();
            using (SqlCommand myCommand = new SqlCommand(
                SecurityModule.SecuritySql.GetUserEjendomSecuritySql(_currentUser), myConnection) { CommandTimeout = 0 })
            {
                using (var oReader = await myCommand.ExecuteReaderAsync())
                {
                    var secItems = new List<SecurityItem>();
                    while (await oReader.ReadAsync())
                    {
                        var item = ReadSecurityItem(oReader);
                        if (item != null)
                        {
                            secItems.Add(item);
                        }
                    }
                    SecurityModule.EjendomSecurity.ReadSecurity(secItems);
                }
            }
        }
    }
}
