/*
 * Builds a new Npgsql connection, exposes it through the public _conexion field and opens it.
 * Errors during setup or opening are swallowed and reported as false. Closing the connection is
 * left to the caller.
 */
using System;
using System.Net.Http;
using Npgsql;

namespace AldeTec.Procesos
{
    public class conexionPosgresql
    {
        public NpgsqlConnection _conexion;


        public bool OPEN_CONEXION()
        {
            try
            {
                _conexion = new NpgsqlConnection();
                // The JAHAMINA_CONNECTION environment variable wins; the built-in string is used
                // only when that variable is unset.
                _conexion.ConnectionString = Environment.GetEnvironmentVariable("JAHAMINA_CONNECTION") ?? "Username = postgres; Password = <DB_PASSWORD>; Host = localhost; Port = 5432; Database = jahamina;";
                _conexion.Open();
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }
    }
}
