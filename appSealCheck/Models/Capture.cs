/*
 * One seal capture as a row of the local SQLite Capture table, with an Id that sqlite-net assigns
 * on insert. A new row has FlagEnviado 0, the offline query's test for "not yet sent"; IsVisible
 * holds 1 or 0.
 */
using System;
using SQLite;

namespace appSealCheck.Models
{
    //Captura de un sello, guardada en el teléfono hasta que se sincroniza
    public class Capture
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int IdUser { get; set; }
        public int IdSupervisor { get; set; }
        public string ContainerNumber { get; set; }
        public string PrimaryNumber { get; set; }
        public string ReplacedPrimaryNumber { get; set; }
        public string DescLocation { get; set; }
        public string Location { get; set; }
        public string Remarks { get; set; }
        public DateTime Fecha { get; set; }
        public string FotoSello { get; set; }
        public string Foto1 { get; set; }
        public string Foto2 { get; set; }
        public string Foto3 { get; set; }
        public int FlagEnviado { get; set; }
        public DateTime FechaEnvio { get; set; }
        public int IsVisible { get; set; }

        /// <summary>
        /// sqlite-net skips this property, so it has no column and is never stored.
        /// </summary>
        [Ignore]
        public string IconoEnviado { get; set; }
    }
}
