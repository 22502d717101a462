/*
 * Prints each row of the table named in args[1] tab-separated, then the izbrojUnose count; given
 * four or more arguments, it calls Brisi_prost_Unos with args[2] and args[3] and counts again.
 */
using System;
using System.Data;

class Program
{
    static void Main(string[] args)
    {
        AppKonekcije.AppKonekcije baza = new AppKonekcije.AppKonekcije(args[0]);
        foreach (DataRow red in baza.ucitajPodatke(null, "SELECT * FROM " + args[1], null, args[1]).Tables[args[1]].Rows)
            Console.WriteLine(string.Join("\t", red.ItemArray));
        Console.WriteLine(baza.izbrojUnose(args[1], baza.konekcija));
        if (args.Length > 3)
        {
            baza.Brisi_prost_Unos(args[2], args[3], args[1]);
            Console.WriteLine(baza.izbrojUnose(args[1], baza.konekcija));
        }
    }
}
