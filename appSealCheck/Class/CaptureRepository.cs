/*
 * Keeps the user's seal captures in a SQLite file, SealCheck.db3, in the local application data
 * folder, through one shared instance whose constructor opens the file and creates the Capture
 * table if it is missing. Each query filters by user id and returns rows oldest first, by their
 * auto-incremented Id. The offline query keeps only rows with FlagEnviado 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using appSealCheck.Models;
using SQLite;

namespace appSealCheck.Class
{
    //Capturas guardadas en el teléfono (SQLite)
    public class CaptureRepository
    {
        public static CaptureRepository Instancia { get; } = new CaptureRepository();

        private readonly SQLiteConnection db;

        private CaptureRepository()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            db = new SQLiteConnection(Path.Combine(folder, "SealCheck.db3"));
            db.CreateTable<Capture>();
        }

        public List<Capture> GetAllCaptures(int idUser)
        {
            return db.Query<Capture>("SELECT * FROM Capture WHERE IdUser = ? ORDER BY Id", idUser);
        }

        //Capturas que no se han subido al servidor
        public List<Capture> GetCapturesOffline(int idUser)
        {
            return db.Query<Capture>("SELECT * FROM Capture WHERE IdUser = ? AND FlagEnviado = 0 ORDER BY Id", idUser);
        }

        public int InsertCapture(Capture captura)
        {
            return db.Insert(captura);
        }

        public int UpdateCaptureObj(Capture captura)
        {
            return db.Update(captura);
        }

        //Oculta o muestra las capturas de un contenedor y devuelve todas las del usuario
        public List<Capture> ShowOrHideGetAllCaptures(int idUser, string containerNumber, bool show)
        {
            // IsVisible is stored as 1 or 0 on every row of that container. GetAllCaptures does
            // not filter on it, so hidden rows still come back in the returned list.
            db.Execute("UPDATE Capture SET IsVisible = ? WHERE IdUser = ? AND ContainerNumber = ?", show ? 1 : 0, idUser, containerNumber);
            return GetAllCaptures(idUser);
        }
    }
}
