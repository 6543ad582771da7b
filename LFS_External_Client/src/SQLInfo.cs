/*
 * Wraps the LFSSQL instance in the SQL field so callers can look up, create, update, reset and
 * delete player accounts and their cars. Each new account gets 40000 cash, zero goods and
 * distance, a join tick count and one UF1 car. AddUser runs before AddCar. Reset and delete remove
 * the user first, then each car name in SQL.Cars.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LFS_External_Client
{
    public class SQLInfo
    {
        public LFSSQL SQL = new LFSSQL();

        public List<string> GetUserCars(string Username)
        {
            // Any exception from the lookup gives an empty list, so callers cannot tell a failed
            // query from a user who owns no cars.
            try
            {
                return SQL.GetCars(Username);
            }
            catch
            {
                return new List<string>();
            }
        }

        public bool GetUser(ref clsConnection c, string Username)
        {
            // An empty name skips the lookup, reports success and leaves c unchanged; otherwise
            // c.Username is set first so SQL.GetUser receives the name through c.
            if (Username != "")
            {
                c.Username = Username;
                if (!SQL.GetUser(ref c))
                    return false;
            }
            return true;
        }

        public byte GetUserOfficer(string Username)
        {
            return Convert.ToByte(SQL.GetOfficer(Username));
        }

        public void NewUser(ref clsConnection c, string Username, bool check)
        {
            bool exists = false;
            // With check false, no lookup runs and a record is always added; with check true, an
            // existing user or an empty name (which GetUser reports as found) adds nothing.
            if (check == true)
            {
                exists = GetUser(ref c, Username);
            }
            if (exists == false)
            {
                c.Username = Username;
                c.Cash = 40000;
                c.OwnedGoods = 0;
                c.TotalDistance = 0;
                c.JoinDate = Environment.TickCount;
                SQL.AddUser(c);
                SQL.AddCar(Username, "UF1");
            }
        }

        public void NewUser(ref clsConnection c)
        {
            c.Cash = 40000;
            c.OwnedGoods = 0;
            c.TotalDistance = 0;
            c.JoinDate = Environment.TickCount;
            SQL.AddUser(c);
            SQL.AddCar(c.Username, "UF1");
        }

        public void NewUser(string username)
        {
            clsConnection c = new clsConnection();
            c.Username = username;
            c.Cash = 40000;
            c.OwnedGoods = 0;
            c.TotalDistance = 0;
            c.JoinDate = Environment.TickCount;
            SQL.AddUser(c);
            SQL.AddCar(c.Username, "UF1");
        }

        public void UpdateUser(clsConnection user)
        {
            SQL.UpdateUser(user);
        }

        public void AccountReset(string Username)
        {
            SQL.RemoveUser(Username);
            // Removes each car name in SQL.Cars for this user, then recreates the account with
            // starting values through NewUser(string).
            foreach (string c in SQL.Cars)
                SQL.RemoveCar(Username, c);
            NewUser(Username);
        }

        public void AddOfficer(string username)
        {
            SQL.AddOfficer(username);
        }

        public void RemoveOfficer(string username)
        {
            SQL.RemoveOfficer(username);
        }

        public void DeleteAccount(string Username)
        {
            SQL.RemoveUser(Username);
            foreach (string c in SQL.Cars)
                SQL.RemoveCar(Username, c);
        }

        public bool StartUp()
        {
            return SQL.StartUp();
        }
    }
}
