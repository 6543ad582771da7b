/*
 * Keeps player records for the client in MySQL. The Users table's columns are found by reflection
 * from the public clsConnection fields that carry a StatsAttribute. A Police table and one
 * single-column table per entry in Cars record status and ownership by whether a row for a
 * username exists. StartUp must succeed first, because it opens the one shared connection that
 * every other method uses. GetUser, AddUser and UpdateUser treat each attribute's Name as a column
 * name, so every attributed field needs a matching Users column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MySql.Data.MySqlClient;
using System.Reflection;

namespace LFS_External_Client
{
    public class LFSSQL
    {
        /// <summary>
        /// The single connection shared by every query; only OpenDatabase opens it, so calls made
        /// before a successful StartUp have no open connection.
        /// </summary>
        private MySqlConnection SQL = new MySqlConnection();

        private void OpenDatabase(string server, string database, string username, string password)
        {
            // Connect Timeout=30 limits how long Open waits for the server to 30 seconds.
            SQL.ConnectionString = "Server=" + server + ";Database=" + database + ";Uid=" + username + ";Pwd=" + password + ";Connect Timeout=30;";
            SQL.Open();
        }

        private string QuoteName(string name)
        {
            // Wraps an identifier in backticks and doubles any backtick inside it, so a`b becomes
            // `a``b` and still reads as one identifier.
            return "`" + name.Replace("`", "``") + "`";
        }

        /// <summary>
        /// Binds the parameters, prepares the command on the connection and returns the number of
        /// affected rows from ExecuteNonQuery.
        /// </summary>
        private int Query(string str, params MySqlParameter[] parameters)
        {
            MySqlCommand command = new MySqlCommand();
            command.Connection = SQL;
            command.CommandText = str;
            command.Parameters.AddRange(parameters);
            command.Prepare();
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Selects every attributed column for c.Username and copies the first matching row into
        /// the same fields; returns false when no row matches.
        /// </summary>
        public bool GetUser(ref clsConnection c)
        {
            MySqlCommand command = new MySqlCommand();
            command.Connection = SQL;
            command.CommandText = "SELECT ";
            foreach (FieldInfo f in typeof(clsConnection).GetFields())
            {
                foreach (StatsAttribute attr in f.GetCustomAttributes(typeof(StatsAttribute), false))
                {
                    command.CommandText += attr.Name + ", ";
                }
            }
            // Trims the trailing ", " left by the loop, so "SELECT cash, goods, " becomes "SELECT
            // cash, goods".
            command.CommandText = command.CommandText.Substring(0, command.CommandText.Length - 2);
            command.CommandText += " FROM Users WHERE username=@username";
            command.Parameters.AddWithValue("@username", c.Username);
            command.Prepare();
            MySqlDataReader MyDataReader = command.ExecuteReader();

            if (MyDataReader.HasRows)
            {
                MyDataReader.Read();
                foreach (FieldInfo f in typeof(clsConnection).GetFields())
                {
                    foreach (StatsAttribute attr in f.GetCustomAttributes(typeof(StatsAttribute), false))
                    {
                        // Only String, Int32 and Byte fields are filled, each read by its
                        // attribute name; attributed fields of any other type keep their current
                        // values.
                        if (f.FieldType.Name == "String")
                        {
                            f.SetValue(c, MyDataReader.GetString(attr.Name));
                        }
                        else if (f.FieldType.Name == "Int32")
                        {
                            f.SetValue(c, MyDataReader.GetInt32(attr.Name));
                        }
                        else if (f.FieldType.Name == "Byte")
                        {
                            f.SetValue(c, MyDataReader.GetByte(attr.Name));
                        }
                    }
                }
            }
            else
            {
                MyDataReader.Close();
                return false;
            }
            MyDataReader.Close();
            return true;
        }

        public void AddUser(clsConnection c)
        {
            // An empty username skips the insert.
            if (c.Username == "") return;
            List<string> Fields = new List<string>();
            List<string> Values = new List<string>();
            List<MySqlParameter> Parameters = new List<MySqlParameter>();

            foreach (FieldInfo f in typeof(clsConnection).GetFields())
            {
                foreach (StatsAttribute attr in f.GetCustomAttributes(typeof(StatsAttribute), false))
                {
                    Fields.Add(attr.Name);
                    // Parameters are numbered in field order (@p0, @p1, ...), which keeps Fields,
                    // Values and Parameters aligned position by position.
                    string paramName = "@p" + Values.Count;
                    Values.Add(paramName);
                    // A null field value is stored as an empty string.
                    Parameters.Add(new MySqlParameter(paramName, f.GetValue(c) ?? ""));
                }
            }

            string insertStr = "INSERT INTO Users(" + string.Join(",", Fields.ToArray()) + ") VALUES (" + string.Join(",", Values.ToArray()) + ");";
            Query(insertStr, Parameters.ToArray());
        }

        public void UpdateUser(clsConnection u)
        {
            if (u.Username == "") return;
            string str = "UPDATE Users SET ";
            List<MySqlParameter> Parameters = new List<MySqlParameter>();

            foreach (FieldInfo f in typeof(clsConnection).GetFields())
            {
                foreach (StatsAttribute attr in f.GetCustomAttributes(typeof(StatsAttribute), false))
                {
                    // username is used in the WHERE clause and joindate keeps its stored value, so
                    // neither column is overwritten.
                    if (attr.Name != "username" && attr.Name != "joindate")
                    {
                        string paramName = "@p" + Parameters.Count;
                        str += attr.Name + "=" + paramName + ", ";
                        // Each value is sent as its ToString text.
                        Parameters.Add(new MySqlParameter(paramName, f.GetValue(u).ToString()));
                    }
                }
            }

            // Drops the final ", " before the WHERE clause is appended.
            str = str.Substring(0, str.Length - 2);

            str += " WHERE username=@username;";
            Parameters.Add(new MySqlParameter("@username", u.Username));
            Query(str, Parameters.ToArray());
        }

        /// <summary>
        /// Names one table per car; GetCars depends on this order to map each result set back to a
        /// car name.
        /// </summary>
        public string[] Cars = new string[] { "UF1", "XFG", "XRG", "LX4", "LX6", "RB4", "FXO", "XRT", "RAC", "FZ5", "UFR", "XFR", "FXR", "XRR", "FZR", "MRT", "FOX", "FBM", "FO8", "BF1" };

        public void AddCar(string username, string car)
        {
            // Records ownership by inserting the username into the table named after the car.
            Query("INSERT INTO " + QuoteName(car) + "(username) VALUES (@username);", new MySqlParameter("@username", username));
        }

        public List<string> GetCars(string username)
        {
            if (username == "") return new List<string>();
            List<string> owned = new List<string>();
            MySqlCommand command = new MySqlCommand();
            command.Connection = SQL;

            command.CommandText = "";
            foreach (string s in Cars)
            {
                // One batch of SELECTs in Cars order, all sharing @username, returns one result
                // set per car.
                command.CommandText += "SELECT * FROM " + s + " WHERE username=@username;";
            }
            command.Parameters.AddWithValue("@username", username);

            MySqlDataReader MyDataReader = command.ExecuteReader();

            // i is the index of the current result set, so Cars[i] names the table being read. It
            // advances only when a set runs out. If the user owns only XFG, the first set yields
            // no row and i becomes 1, then the second set yields a row and XFG is added.
            int i = 0;
            while (true)
            {
                if (MyDataReader.Read())
                {
                    // Column 0 is the username column; a table holding two rows for the same user
                    // adds that car twice.
                    if (MyDataReader.GetString(0) != "") owned.Add(Cars[i]);
                }
                else
                {
                    i++;
                    if (MyDataReader.NextResult() == false) break;
                }
            }

            MyDataReader.Close();
            return owned;
        }

        public void RemoveUser(string username)
        {
            Query("DELETE FROM Users WHERE username=@username", new MySqlParameter("@username", username));
        }

        /// <summary>
        /// A user counts as an officer when any Police row holds that username; an empty username
        /// returns false without querying.
        /// </summary>
        public bool GetOfficer(string username)
        {
            if (username == "") return false;
            MySqlCommand command = new MySqlCommand();
            command.Connection = SQL;

            command.CommandText = "SELECT * FROM Police WHERE username=@username;";
            command.Parameters.AddWithValue("@username", username);

            command.Prepare();
            MySqlDataReader MyDataReader = command.ExecuteReader();

            if (MyDataReader.HasRows)
            {
                MyDataReader.Close();
                return true;
            }
            MyDataReader.Close();
            return false;
        }

        public void RemoveOfficer(string username)
        {
            Query("DELETE FROM Police WHERE username=@username", new MySqlParameter("@username", username));
        }

        /// <summary>
        /// Existing rows are not checked, so adding the same officer twice inserts two rows, and
        /// RemoveOfficer deletes all of them.
        /// </summary>
        public void AddOfficer(string username)
        {
            Query("INSERT INTO Police(username) VALUES (@username);", new MySqlParameter("@username", username));
        }

        public void RemoveCar(string username, string car)
        {
            Query("DELETE FROM " + QuoteName(car) + " WHERE username=@username", new MySqlParameter("@username", username));
        }

        /// <summary>
        /// Any exception while opening or creating tables is caught and turns into false; true
        /// means every step ran.
        /// </summary>
        public bool StartUp()
        {
            try
            {
                OpenDatabase(new SettingsReader().GetDatabaseHost(), "DATABASE_NAME", "DATABASE_USER", "DATABASE_PASSWORD");
                // The column names here must match the StatsAttribute names that the
                // reflection-based queries use.
                Query("CREATE TABLE IF NOT EXISTS Users(id INT NOT NULL AUTO_INCREMENT,PRIMARY KEY(id),username char(23) NOT NULL,cash INT NOT NULL,goods INT NOT NULL,distance INT NOT NULL,joindate INT NOT NULL,lastlotto INT NOT NULL,totaltime INT NOT NULL,officertime INT NOT NULL);");
                Query("CREATE TABLE IF NOT EXISTS Police(username CHAR(23));");

                foreach (string s in Cars)
                {
                    Query("CREATE TABLE IF NOT EXISTS " + s + "(username CHAR(23));");
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
