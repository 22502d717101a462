/*
 * xUnit tests for AppKonekcije against Proba.mdf. The constructor rebuilds tables Grad and Ulica
 * with three cities, one of them referenced from Ulica, so each test starts from the same rows. A
 * WinForms timer closes every form it finds and records its caption in poruke, so tests can count
 * the message boxes the class shows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using Xunit;

public class Testovi : IDisposable
{
    AppKonekcije.AppKonekcije baza = new AppKonekcije.AppKonekcije("Proba.mdf");
    List<string> poruke = new List<string>();
    /// <summary>
    /// Ticks only while a message loop runs, such as a modal box's.
    /// </summary>
    Timer tajmer = new Timer { Enabled = true };

    public Testovi()
    {
        // Closes each message box that a job shows, and keeps its caption.
        tajmer.Tick += (s, e) =>
        {
            foreach (Form kutija in Application.OpenForms)
            {
                poruke.Add(kutija.Text);
                kutija.Close();
                // Closes one form per tick, since closing changes OpenForms during the loop.
                break;
            }
        };
        baza.konektujSe();
        // Ulica is dropped first because it references Grad.
        foreach (string upit in new[] { "DROP TABLE IF EXISTS Ulica", "DROP TABLE IF EXISTS Grad",
            "CREATE TABLE Grad (Id integer primary key, Naziv nvarchar(50))", "CREATE TABLE Ulica (GradId int references Grad(Id))",
            "INSERT INTO Grad (Naziv) VALUES (@a), (@b), (@c)", "INSERT INTO Ulica SELECT Id FROM Grad WHERE Naziv = @c" })
        {
            // Every statement gets all three parameters, used or not.
            SqlCommand cmd = new SqlCommand(upit, baza.konekcija);
            cmd.Parameters.AddWithValue("@a", "Novi Sad");
            cmd.Parameters.AddWithValue("@b", "Novi_Sad");
            cmd.Parameters.AddWithValue("@c", "Beograd");
            cmd.ExecuteNonQuery();
        }
        baza.zatvoriKonekciju();
    }

    public void Dispose()
    {
        tajmer.Dispose();
    }

    [Fact]
    public void KonektujSeIZatvoriKonekciju()
    {
        baza.konektujSe();
        Assert.Equal(ConnectionState.Open, baza.konekcija.State);
        baza.zatvoriKonekciju();
        Assert.Equal(ConnectionState.Closed, baza.konekcija.State);
        AppKonekcije.AppKonekcije losa = new AppKonekcije.AppKonekcije("nema\\Proba.mdf");
        losa.konektujSe();
        // A missing file is expected to show one box captioned Greška and leave the connection
        // closed.
        Assert.Equal(new[] { "Greška" }, poruke);
        Assert.Equal(ConnectionState.Closed, losa.konekcija.State);
    }

    [Fact]
    public void UcitajPodatke()
    {
        DataTable gradovi = baza.ucitajPodatke(null, "SELECT Naziv FROM Grad ORDER BY Naziv", null, "Gradovi").Tables["Gradovi"];
        Assert.Equal(3, gradovi.Rows.Count);
        Assert.Equal("Beograd", gradovi.Rows[0][0]);
        // An unknown table is expected to give no tables and one box.
        Assert.Empty(baza.ucitajPodatke(null, "SELECT * FROM Nema", null, "Nema").Tables);
        Assert.Single(poruke);
    }

    [Fact]
    public void IzbrojUnose()
    {
        Assert.Equal(3, baza.izbrojUnose("Grad", baza.konekcija));
        Assert.Equal(0, baza.izbrojUnose("Nema", baza.konekcija));
        Assert.Single(poruke);
    }

    [Fact]
    public void BrisiProstUnos()
    {
        baza.Brisi_prost_Unos("Naziv", "Novi_Sad", "Grad");
        Assert.Single(poruke);
        Assert.Equal(2, baza.izbrojUnose("Grad", baza.konekcija));
        // Beograd is referenced from Ulica, so two more boxes are expected and the count stays 2.
        baza.Brisi_prost_Unos("Naziv", "Beograd", "Grad");
        Assert.Equal(3, poruke.Count);
        Assert.Equal(2, baza.izbrojUnose("Grad", baza.konekcija));
    }
}
