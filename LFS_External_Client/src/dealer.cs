/*
 * Prices each car model by its code and derives a resale value from that price.
 */
using System;

namespace LFS_External_Client
{
    internal static class Dealer
    {
        public static int GetCarPrice(string CarName)
        {
            // Matching ignores case, so "xfg" and "XFG" both give 4500; a null name throws when
            // ToUpper is called.
            switch (CarName.ToUpper())
            {
                case "UF1":
                    return 3000;
                case "XFG":
                    return 4500;
                case "XRG":
                    return 6000;
                case "LX4":
                    return 15000;
                case "LX6":
                    return 25000;
                case "RB4":
                    return 12000;
                case "FXO":
                    return 12000;
                case "XRT":
                    return 14000;
                case "RAC":
                    return 30000;
                case "FZ5":
                    return 38000;
                case "UFR":
                    return 45000;
                case "XFR":
                    return 50000;
                case "FXR":
                    return 120000;
                case "XRR":
                    return 120000;
                case "FZR":
                    return 130000;
                case "MRT":
                    return 30000;
                case "FOX":
                    return 150000;
                case "FBM":
                    return 150000;
                case "FO8":
                    return 165000;
                case "BF1":
                    return 350000;
            }
            // Codes not listed fall through to a price of zero, so their value is zero too.
            return 0;
        }

        public static int GetCarValue(string CarName)
        {
            // Multiplying before dividing keeps integer precision: XFG gives 4500 * 70 = 315000,
            // then 315000 / 100 = 3150; the largest price, 350000, reaches 24500000, well within
            // int range.
            return GetCarPrice(CarName) * 70 / 100;
        }
    }
}
