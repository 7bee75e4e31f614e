/*
 * Runs the smGetAuthorization function through CadHost.Acad against a MariaDB database reached
 * through the SMARTSM_MARIADB_* environment variables, then checks the result that CadHost.Result
 * pulls from the output and the rows stored for the login. Each test that writes uses a login
 * ending in a new GUID, so rows left by earlier runs cannot match its query.
 */
using System;
using System.Globalization;
using MySql.Data.MySqlClient;
using Xunit;

namespace SmartSM.Tests
{
    /// <summary>smGetAuthorization against the MariaDB that scripts/test.sh starts (SMARTSM_MARIADB_* variables).</summary>
    public class AcadAuthorizationTests
    {
        /// <summary>
        /// If a variable is missing, this throws with a message naming it, so a test fails before
        /// it tries to connect anywhere.
        /// </summary>
        static string Env(string name) => Environment.GetEnvironmentVariable("SMARTSM_MARIADB_" + name)
            ?? throw new InvalidOperationException("SMARTSM_MARIADB_" + name + " is not set: run the tests with bash scripts/test.sh, which starts MariaDB");

        /// <summary>
        /// Builds a call with fourteen string arguments; the password goes in the fifth place,
        /// which the error text in A7_TooFewArguments calls "code".
        /// </summary>
        static string Call(string password, string login) =>
            $"(smGetAuthorization \"{Env("ADDRESS")}\" \"{Env("PORT")}\" \"authorizations\" \"{Env("USER")}\" \"{password}\" \"{login}\" \"WS-07\" \"Acme Survey\" \"SN-123\" \"SmartSM\" \"25.1\" \"AutoCAD\" \"first note\" \"second note\")";

        /// <summary>The rows stored for a login, "column|column|…" a row.</summary>
        static string Rows(string login)
        {
            using (var conn = new MySqlConnection($"server={Env("ADDRESS")};port={Env("PORT")};database=example_authorization;user id={Env("USER")};pwd={Env("PASSWORD")};"))
            {
                conn.Open();
                var cmd = new MySqlCommand("SELECT * FROM authorizations WHERE txtLoginName = @login", conn);
                cmd.Parameters.AddWithValue("@login", login);
                string rows = "";
                using (MySqlDataReader r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        // Each column value is joined with "|" and each row ends in a newline; a
                        // DateTime within five minutes of the current time prints as "now", so the
                        // expected row does not depend on the clock.
                        for (int i = 0; i < r.FieldCount; i++)
                            rows += (i > 0 ? "|" : "") + (r.GetValue(i) is DateTime d ? (Math.Abs((DateTime.Now - d).TotalMinutes) < 5 ? "now" : d.ToString(CultureInfo.InvariantCulture)) : r.GetValue(i));
                        rows += "\n";
                    }
                return rows;
            }
        }

        [Fact]
        public void A7_WritesTheUsageRow()
        {
            string login = "jdoe-" + Guid.NewGuid().ToString("N");
            string output = CadHost.Acad(Call(Env("PASSWORD"), login) + "\n", "SmartSMStyle26.dll");
            Assert.Equal("5", CadHost.Result(output));
            Assert.Equal(login + "|WS-07|Acme Survey|SN-123|SmartSM|25.1|AutoCAD|first note|second note|now\n", Rows(login));
        }

        [Fact]
        public void A7_WrongPasswordStopsAtOpen()
        {
            string login = "jdoe-" + Guid.NewGuid().ToString("N");
            string output = CadHost.Acad(Call("not-the-password", login) + "\n", "SmartSMStyle26.dll");
            Assert.Equal("8", CadHost.Result(output));
            // An empty string means no row was stored for this login.
            Assert.Equal("", Rows(login));
        }

        [Fact]
        public void A7_TooFewArguments()
        {
            // This call passes thirteen arguments, one fewer than Call, and leaves out the second
            // note.
            string output = CadHost.Acad("(smGetAuthorization \"127.0.0.1\" \"3306\" \"authorizations\" \"u\" \"p\" \"jdoe\" \"WS\" \"Acme\" \"SN\" \"SmartSM\" \"25.1\" \"AutoCAD\" \"note\")\n", "SmartSMStyle26.dll");
            Assert.Contains("\nError: too few arguments: address, port, name, user, code, txtLoginName, txtWorkstation, txtCompany, txtSerialNumber, txtProduct, txtCADVersion, txtCADType, txtNote1, txtNote2 ", output);
            Assert.Equal("0", CadHost.Result(output));
        }
    }
}
