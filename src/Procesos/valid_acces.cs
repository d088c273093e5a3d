/*
 * Checks credentials against the PostgreSQL users table, issues a session token and later
 * validates such tokens. login_valid opens a connection and looks up the user. On a match it
 * stores a new GUID in token, and UPDATE_TOKEN writes it with the current date and time over the
 * same still-open connection. VALIDA_TOKEN accepts a token only while it equals tokenv and the
 * stored date plus time plus five minutes is not earlier than localtimestamp. Results come back
 * through the public estado, token and descripcion fields, and VALIDA_TOKEN also returns a string.
 */
using System;
using System.Net.Http;
using Npgsql;
using System.Data;

namespace AldeTec.Procesos
{
    public class valid_acces
    {
        /// <summary>
        /// The connection, command and reader are instance state shared by login_valid and
        /// UPDATE_TOKEN, and each public call replaces them with new objects.
        /// </summary>
        conexionPosgresql conecta;
        NpgsqlCommand _sqlcommand;
        NpgsqlDataReader _dataReader;
        public bool estado;
        public String token;
        public String descripcion;

        public void login_valid(String user, String pass)
        {
            try
            {
                // estado is reset first so that any path that does not reach a matching row
                // reports failure.
                estado = false;
                conecta = new conexionPosgresql();
                if (conecta.OPEN_CONEXION())
                {
                    String queryS;
                    // Salted (bcrypt) hashes; rows stored before them keep their MD5.
                    queryS = "select * from users where usuario = @usuario and (pass = crypt(@pass, pass) or pass = MD5(@pass))";
                    _sqlcommand = new NpgsqlCommand(queryS, conecta._conexion);
                    // A null user or password is sent as an empty string, so it is compared as
                    // text rather than as SQL NULL.
                    _sqlcommand.Parameters.AddWithValue("usuario", user ?? "");
                    _sqlcommand.Parameters.AddWithValue("pass", pass ?? "");
                    _dataReader = _sqlcommand.ExecuteReader(CommandBehavior.Default);
                    // The failure message is set in advance, so a query that returns no row leaves
                    // it in place; a match overwrites it.
                    this.descripcion = "usuario o password incorrecto";
                    if (_dataReader.Read())
                    {
                        // The reader must be closed before UPDATE_TOKEN runs another command on
                        // the same connection, because Npgsql allows only one open reader per
                        // connection.
                        _dataReader.Close();
                        this.estado = true;
                        this.token = System.Guid.NewGuid().ToString();
                        this.descripcion = "Acceso correcto";
                        // This runs after token is assigned because it writes this.token. If the
                        // update fails, it resets estado and token, so the login reports failure.
                        UPDATE_TOKEN(user);
                    }
                }
                else
                {
                    this.estado = false;
                    this.token = "";
                    this.descripcion = "Error conexion a la Db";
                }
            }
            catch (Exception ex)
            {
                this.descripcion = ex.Message;
            }
            // This sits after the try/catch, so the connection is closed after a match, a mismatch
            // or a caught error alike.
            conecta._conexion.Close();
        }

        /// <summary>
        /// Expects the connection that login_valid opened to still be open. Errors are caught here
        /// and turned into a failed login instead of being thrown.
        /// </summary>
        private void UPDATE_TOKEN(String user)
        {
            try
            {
                String queryS;
                queryS = "update Users set timeconexion = current_time,dateconexion = current_date,tokenV = @token where usuario = @usuario";
                _sqlcommand = new NpgsqlCommand(queryS, conecta._conexion);
                _sqlcommand.Parameters.AddWithValue("token", this.token ?? "");
                _sqlcommand.Parameters.AddWithValue("usuario", user ?? "");
                _sqlcommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                this.estado = false;
                this.token = "";
                this.descripcion = ex.Message;
            }
        }


        public String VALIDA_TOKEN(String TOKEN)
        {
            try
            {
                conecta = new conexionPosgresql();
                if (conecta.OPEN_CONEXION())
                {
                    String queryS;
                    // (5 || ' minutes')::interval is five minutes. For example, a token written at
                    // 10:00 matches until 10:05 on the same dateconexion, and at 10:05:01 no row
                    // comes back.
                    queryS = "select * from Users where dateconexion+timeconexion+(5 || ' minutes')::interval >= localtimestamp and tokenv = @token";
                    _sqlcommand = new NpgsqlCommand(queryS, conecta._conexion);
                    _sqlcommand.Parameters.AddWithValue("token", TOKEN ?? "");
                    _dataReader = _sqlcommand.ExecuteReader(CommandBehavior.Default);
                    // A matching row is the only path that returns TRUE. On that path, as on the
                    // error paths, estado and descripcion are left unchanged.
                    if (_dataReader.Read())
                    {
                        _dataReader.Close();
                        conecta._conexion.Close();
                        return "TRUE";
                    }
                }
                else
                {
                    return "Error de conexion a DB";
                }
            }
            catch (Exception ex)
            {
                // The exception message is returned, so a caller that compares against TRUE treats
                // it as a rejection.
                conecta._conexion.Close();
                return ex.Message;
            }
            conecta._conexion.Close();
            // Only a token with no matching row sets estado and descripcion. The text returned
            // here is shorter than the stored descripcion.
            this.estado = false;
            this.descripcion = "Token invalido o tiempo limite";
            return "Token invalido";
        }


    }
}
