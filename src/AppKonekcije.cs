/*
 * Wraps one SQL Server Express connection to a database file beside the executable, with helpers
 * to open and close it, load a query into a DataSet, count a table's rows and delete a row by key.
 * Errors are shown in message boxes instead of being thrown, so callers get a fallback value such
 * as null or 0. The counting and deleting helpers open and close the shared connection themselves.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Forms;

namespace AppKonekcije
{
    public class AppKonekcije
    {
        public SqlConnection konekcija;
        public string rutaBaze;
        public string nazivBaze;

        public AppKonekcije(string NazivBazeI_EXT)
        {
            this.nazivBaze = NazivBazeI_EXT;
            // The file is looked up in the application's startup folder, so "Baza.mdf" resolves to
            // that folder plus "\Baza.mdf".
            rutaBaze = Application.StartupPath + "\\" + NazivBazeI_EXT;
            // Only builds the connection; nothing is opened until konektujSe is called.
            konekcija = new SqlConnection(@"Data Source=.\SQLEXPRESS;AttachDbFilename=" + rutaBaze + ";Integrated Security=True;Connect Timeout=30;User Instance=True");
        }

        /// <summary>
        /// Only SqlException is caught, so opening an already open connection throws
        /// InvalidOperationException to the caller.
        /// </summary>
        public void konektujSe()
        {
            try
            {
                konekcija.Open();
            }
            catch (SqlException ex)
            {
                MessageBox.Show(ex.Message, "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Metoda koja zatvara konekciju sa bazom podataka.
        /// </summary>
        public void zatvoriKonekciju()
        {
            try
            {
                konekcija.Close();
            }
            catch (SqlException ex)
            {
                MessageBox.Show(ex.Message, "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <param name="komanda">Select upit koji povlacim.</param>
        /// <param name="daPunjenjaDsDestinacije">SQLDataAdapter</param>
        public DataSet ucitajPodatke(DataSet dsDestinacije, string komanda, SqlDataAdapter daPunjenjaDsDestinacije, string nazivTabele_u_DS_dest)
        {
            dsDestinacije = null;
            try
            {
                // Fill opens the connection itself when it is closed and restores that state
                // afterwards, so no konektujSe call is needed here.
                daPunjenjaDsDestinacije = new SqlDataAdapter(komanda, konekcija);
                dsDestinacije = new DataSet();
                daPunjenjaDsDestinacije.Fill(dsDestinacije,nazivTabele_u_DS_dest);
                return dsDestinacije;
            }
            catch(Exception exc)
            {
                MessageBox.Show(exc.Message);
                // Returns null if the failure came before the DataSet was created, otherwise the
                // DataSet as Fill left it.
                return dsDestinacije;
            }
        }

        public int izbrojUnose(String imeTabeleKojojSeBrojeUnosi, SqlConnection konekcija)
        {
            try
            {
                int br = 0;
                this.konektujSe();
                string ispis = "Select Count(*) FROM  " + imeTabeleKojojSeBrojeUnosi;
                SqlCommand cmd = new SqlCommand(ispis, konekcija);
                SqlDataReader res = cmd.ExecuteReader();
                // COUNT(*) returns a single row, so the loop assigns br once.
                if (res.HasRows)
                    while (res.Read())
                        br = Convert.ToInt32(res.GetValue(0));
                res.Close();
                this.zatvoriKonekciju();

                return br;
            }
            catch (Exception exc)
            {
                this.zatvoriKonekciju();
                MessageBox.Show(exc.Message);
                // A failure and an empty table both yield 0.
                return 0;
            }
        }
        public void Brisi_prost_Unos(string kolonaKljuca, string kljucTabele, string nazivTabele)
        {
            // The key is bound as a parameter, but the table and column names are spliced into the
            // text.
            string brisanjeUnosa = "Delete From " + nazivTabele + " Where " + kolonaKljuca + " = @kljuc";
            try
            {
                this.konektujSe();
                SqlCommand cmd = new SqlCommand(brisanjeUnosa, this.konekcija);
                // A null key is sent as an empty string.
                cmd.Parameters.AddWithValue("@kljuc", kljucTabele ?? string.Empty);
                cmd.ExecuteNonQuery();
                MessageBox.Show("Uspešno ste izbrisali željeni unos");
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
                MessageBox.Show("Što znaèi da pokušavate da obrišete iz tabele " + nazivTabele + " celokupan unos pomoæu " + kolonaKljuca + ", ali vam je zabranjeno brisanje jer se " + kolonaKljuca + " ,tj. podaci, nalaze u relaciji sa nekom drugom tabelom!");
            }
            finally
            {
                // Runs whether the delete succeeded or failed, so the connection is closed on both
                // paths.
                zatvoriKonekciju();
            }
        }
    }//--------------------------kraj klase
}
