/*
 * Runs a caller-supplied SQL query against SQL Server and maps each result row into a display
 * record, either per tenancy or per property. Both readers open their own connection, execute with
 * no command timeout, read rows asynchronously and return the filled list once the reader is
 * exhausted. Columns are read by ordinal position, so the query's SELECT list must match the
 * positions the code expects. Columns that may be NULL are checked before reading, and per-row key
 * strings, a display text and two differences are derived. A row that throws while being mapped is
 * left out; the property reader logs the message, while the tenancy reader drops it silently.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using KonvToolbox;
using KonvUiToolbox;
using KonvBririZaToolbox;
using RennoBex;
using ModuleHandling;
using BririZa.Legacy.Security;
using BririZa.Legacy.Security.SqlInitializer;

namespace Opkraevningstjek
{
    public partial class AlmenForm : DevExpress.XtraBars.Ribbon.RibbonForm
    {
        #region Fields

        /// <summary>
        /// Static, so one dictionary is shared by every instance of the form, holding at most one
        /// XmlSerializer per Type key.
        /// </summary>
        private static readonly
            Dictionary<Type, XmlSerializer> XmlSerializerCache =
                new Dictionary<Type, XmlSerializer>();

        #endregion

        /// <summary>
        /// Expects at least 34 columns in a fixed order. Columns 0 to 11 are read without a NULL
        /// check, so a NULL there throws and that row is omitted. Returns an empty list if the
        /// query yields no rows or every row fails.
        /// </summary>
        private async Task<List<LejerDisplayData>> GetLejeMaal(string connectionstring, string sql)
        {
            using (var conn = new SqlConnection(connectionstring))
            {
                var rList = new List<LejerDisplayData>();
                // Open connection to database
                await conn.OpenAsync();

                // Create command
                using (var cmd = new SqlCommand(sql, conn))
                {
                    // A CommandTimeout of 0 makes ADO.NET wait for the query indefinitely instead
                    // of using the default limit.
                    cmd.CommandTimeout = 0;
                    using (var reader = await cmd.ExecuteReaderAsync())
                        // Read through and save each row from result.
                        while (await reader.ReadAsync())
                        {
                            // Any exception while mapping a single row is swallowed: an invalid
                            // cast, a NULL in a required column or an unparseable date string.
                            // That row is dropped and reading continues with the next one.
                            try
                            {
                                var record = new LejerDisplayData
                                {
                                    selskab = reader.GetFieldValue<int>(0),
                                    ejendom = reader.GetFieldValue<int>(1),
                                    lejemaal = reader.GetFieldValue<int>(2),
                                    lejer = reader.GetFieldValue<int>(3),
                                    juridisklejer1 = reader.GetFieldValue<string>(4),
                                    opkrtype = reader.GetFieldValue<string>(5),
                                    opkrtekst = reader.GetFieldValue<string>(6),
                                    opkravetnow = reader.GetFieldValue<decimal>(7),
                                    calculatednow = reader.GetFieldValue<decimal>(8),
                                    opkravetlast = reader.GetFieldValue<decimal>(9),
                                    opkravetinperiode = reader.GetFieldValue<decimal>(10),
                                    opkrGruppe = reader.GetFieldValue<string>(11)
                                };
                                // Columns 13 to 18 hold the tenancy comment (author, date, text)
                                // and the lease comment. Each is optional and keeps the record's
                                // default when NULL.
                                if (!Convert.IsDBNull(reader[13]))
                                    record.kommentaraf = reader.GetFieldValue<string>(13);
                                if (!Convert.IsDBNull(reader[14]))
                                {
                                    // The comment date arrives as text and is parsed with
                                    // Convert.ToDateTime under the current culture. An empty
                                    // string leaves the date unset, but text that cannot be parsed
                                    // throws and discards the whole row.
                                    var val = reader.GetFieldValue<string>(14);
                                    if (!string.IsNullOrEmpty(val))
                                        record.kommentardato = Convert.ToDateTime(val);
                                }

                                if (!Convert.IsDBNull(reader[15]))
                                    record.kommentartekst = reader.GetFieldValue<string>(15);
                                if (!Convert.IsDBNull(reader[16]))
                                    record.lmlkommentaraf = reader.GetFieldValue<string>(16);
                                if (!Convert.IsDBNull(reader[17]))
                                {
                                    // Same text-to-date handling as column 14. Empty leaves
                                    // lmlkommentardato unset, and invalid text drops the row.
                                    var val = reader.GetFieldValue<string>(17);
                                    if (!string.IsNullOrEmpty(val))
                                        record.lmlkommentardato = Convert.ToDateTime(val);
                                }

                                // Column 12 is read here, after 13 to 17. Only the ordinal
                                // matters, not the order of these statements.
                                if (!Convert.IsDBNull(reader[12]))
                                    record.oldersum = reader.GetFieldValue<decimal>(12);
                                if (!Convert.IsDBNull(reader[18]))
                                    record.lmlkommentartekst = reader.GetFieldValue<string>(18);
                                record.lejerstreng =
                                    $"{record.selskab}-{record.ejendom}-{record.lejemaal}-{record.lejer}";

                                if (!Convert.IsDBNull(reader[19]))
                                    record.OpkrtypenrKommentar = reader.GetFieldValue<string>(19);

                                if (!Convert.IsDBNull(reader[20]))
                                    record.OpkrtypenrKommentarAf = reader.GetFieldValue<string>(20);

                                // Unlike columns 14 and 17, the comment dates in columns 21, 24,
                                // 27, 30 and 33 are read directly as DateTime. The query must
                                // return a date type there, or the cast fails and the row is
                                // dropped.
                                if (!Convert.IsDBNull(reader[21]))
                                    record.OpkrtypenrKommentarDato = reader.GetFieldValue<DateTime>(21);

                                if (!Convert.IsDBNull(reader[22]))
                                    record.OpkrtypeLejemaalKommentar = reader.GetFieldValue<string>(22);

                                if (!Convert.IsDBNull(reader[23]))
                                    record.OpkrtypeLejemaalKommentarAf = reader.GetFieldValue<string>(23);

                                if (!Convert.IsDBNull(reader[24]))
                                    record.OpkrtypeLejemaalKommentarDato = reader.GetFieldValue<DateTime>(24);

                                if (!Convert.IsDBNull(reader[25]))
                                    record.OpkrtypeLejerKommentar = reader.GetFieldValue<string>(25);

                                if (!Convert.IsDBNull(reader[26]))
                                    record.OpkrtypeLejerKommentarAf = reader.GetFieldValue<string>(26);

                                if (!Convert.IsDBNull(reader[27]))
                                    record.OpkrtypeLejerKommentarDato = reader.GetFieldValue<DateTime>(27);

                                if (!Convert.IsDBNull(reader[28]))
                                    record.OpkrtypeEjendomKommentar = reader.GetFieldValue<string>(28);

                                if (!Convert.IsDBNull(reader[29]))
                                    record.OpkrtypeEjendomKommentarAf = reader.GetFieldValue<string>(29);

                                if (!Convert.IsDBNull(reader[30]))
                                    record.OpkrtypeEjendomKommentarDato = reader.GetFieldValue<DateTime>(30);

                                if (!Convert.IsDBNull(reader[31]))
                                    record.EjendomKommentar = reader.GetFieldValue<string>(31);

                                if (!Convert.IsDBNull(reader[32]))
                                    record.EjendomKommentarAf = reader.GetFieldValue<string>(32);

                                if (!Convert.IsDBNull(reader[33]))
                                    record.EjendomKommentarDato = reader.GetFieldValue<DateTime>(33);
                                // Tenancy key built from the four ids. For example, selskab 1,
                                // ejendom 20, lejemaal 3 and lejer 2 give "1-20-3-2", and the
                                // lease key without the tenant gives "1-20-3".
                                record.lejerstreng =
                                    $"{record.selskab}-{record.ejendom}-{record.lejemaal}-{record.lejer}";
                                record.lejemaalstreng =
                                    $"{record.selskab}-{record.ejendom}-{record.lejemaal}";
                                record.opkrtypedisplayTekst = record.opkrtype + " " + record.opkrtekst;
                                // difference1 compares what is charged now with the last charge:
                                // 5200 - 5000 = 200. difference2 uses the calculated amount
                                // instead: 5100 - 5000 = 100.
                                record.difference1 = record.opkravetnow - record.opkravetlast;
                                record.difference2 = record.calculatednow - record.opkravetlast;
                                // The record is added only after every column has been read, so a
                                // failure anywhere in the row leaves no partial record in the
                                // list.
                                rList.Add(record);
                            }
                            catch
                            {
                            }
                        }

                    // Returned after the reader is disposed. The connection closes when the outer
                    // using block ends.
                    return rList;
                }
            }
        }

        /// <summary>
        /// Reads a different column layout, positions 0 to 13. Ids, codes, texts and the group fall
        /// back to 0 or "" on NULL, but the amounts in columns 4 to 7 are read unchecked, so a NULL
        /// amount makes the row fail.
        /// </summary>
        private async Task<List<EjendomDisplayData>> GetEjendomAsync(string connectionstring, string sql)
        {
            using (var conn = new SqlConnection(connectionstring))
            {
                var rList = new List<EjendomDisplayData>();
                // Open connection to database
                await conn.OpenAsync();

                // Create command
                using (var cmd = new SqlCommand(sql, conn))
                {
                    // No timeout here either, so a slow query blocks this await until the server
                    // answers.
                    cmd.CommandTimeout = 0;
                    using (var reader = await cmd.ExecuteReaderAsync())
                        // Read through and save each row from result.
                        while (await reader.ReadAsync())
                            try
                            {
                                var record = new EjendomDisplayData
                                {
                                    selskab = !Convert.IsDBNull(reader[0]) ? reader.GetFieldValue<int>(0) : 0,
                                    ejendom = !Convert.IsDBNull(reader[1]) ? reader.GetFieldValue<int>(1) : 0,
                                    opkrtype = !Convert.IsDBNull(reader[2]) ? reader.GetFieldValue<string>(2) : "",
                                    opkrtekst = !Convert.IsDBNull(reader[3]) ? reader.GetFieldValue<string>(3) : "",
                                    opkravetlast = reader.GetFieldValue<decimal>(6),
                                    opkravetnow = reader.GetFieldValue<decimal>(4),
                                    opkravetinperiode = reader.GetFieldValue<decimal>(7),
                                    boligposid = !Convert.IsDBNull(reader[11]) ? reader.GetFieldValue<int>(11) : 0,
                                    opkrGruppe =
                                        !Convert.IsDBNull(reader[12]) ? reader.GetFieldValue<string>(12) : "",
                                    calculatednow = reader.GetFieldValue<decimal>(5)
                                };
                                // The derived fields use only values already read, so they are set
                                // before the optional approval columns. As in GetLejeMaal,
                                // difference1 and difference2 are measured against opkravetlast.
                                record.opkrtypedisplayTekst = record.opkrtype + " " + record.opkrtekst;
                                record.difference1 = record.opkravetnow - record.opkravetlast;
                                record.difference2 = record.calculatednow - record.opkravetlast;
                                if (!Convert.IsDBNull(reader[8]))
                                    record.godkendtaf = reader.GetFieldValue<string>(8);
                                if (!Convert.IsDBNull(reader[9]))
                                {
                                    // The approval date comes as text. Empty leaves godkendt
                                    // unset; unparseable text throws and the row is logged and
                                    // skipped.
                                    var val = reader.GetFieldValue<string>(9);
                                    if (!string.IsNullOrEmpty(val))
                                        record.godkendt = Convert.ToDateTime(val);
                                }

                                // Column 13 is the older sum, optional and read after columns 8
                                // and 9.
                                if (!Convert.IsDBNull(reader[13]))
                                    record.oldersum = reader.GetFieldValue<decimal>(13);
                                if (!Convert.IsDBNull(reader[10]))
                                    record.godkendttekst = reader.GetFieldValue<string>(10);
                                rList.Add(record);
                            }
                            catch (Exception ex)
                            {
                                // Only the exception message goes to the event log, with no row
                                // identity. The row is omitted and the loop continues.
                                EventLogHandler.WriteToEventLog(ex.Message, EventLogEntryType.Error);
                            }

                    // May return an empty list when every row failed. Callers cannot tell that
                    // apart from a query with no rows except through the event log.
                    return rList;
                }
            }
        }
    }
}
