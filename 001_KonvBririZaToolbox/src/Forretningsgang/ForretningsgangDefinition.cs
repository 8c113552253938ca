/*
 * Loads a definition's data by id through a BrReader built from either separate connection
 * settings or a connection string, and exposes the loaded list as DefinitionData, which stays
 * unset until LoadById has run.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using KonvBririZaToolbox.BrReader;
using KonvBririZaToolbox.Db;

namespace KonvBririZaToolbox.Forretningsgang
{
    public class ForretningsgangDefinition
    {
        private readonly BrReader.BrReader _brReader;

        public int ForrDefId { get; set; }
        private List<BrData> FoundForrDef { get; set; }

        public List<BrData> DefinitionData => FoundForrDef;

        public ForretningsgangDefinition(string server, string database, string user, string psw, bool integrated = false)
        {
            _brReader = new BrReader.BrReader(server, database, user, psw, integrated);
        }

        public ForretningsgangDefinition(string connectionString)
        {
            _brReader = new BrReader.BrReader(connectionString);
        }
        public void LoadById(int forrDefId)
        {
            ForrDefId = forrDefId;
            // Stores the id first because the private overload reads ForrDefId instead of taking a
            // parameter.
            LoadById();
        }
        private void LoadById()
        {
            FoundForrDef = _brReader.LoadById(ForrDefId);
        }

    }
}
