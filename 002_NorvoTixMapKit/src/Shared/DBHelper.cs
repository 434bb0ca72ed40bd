/*
 * Wraps one ADO.NET connection and one command on it, for the provider chosen by the type
 * parameters, and opens the connection on construction if it is closed. A caller either passes an
 * existing connection, which stays theirs, or a connection string, from which a connection is
 * created and owned here. Dispose releases the command, and closes the connection only when it is
 * owned.
 */
using System;
using System.ComponentModel;
using System.Data.Common;

namespace NorvoTix.MapKit.Shared
{
    public class DBHelper<T, K> : IDisposable
        where T : DbConnection, new()
        where K : DbCommand, new()
    {
        private bool _isConnectionOwner = true;
        private T _connection;
        private K _command;

        public DBHelper(T connection, string commandText, int commandTimeout)
        {
            // A connection passed in belongs to the caller, so Dispose will neither close nor
            // dispose it.
            this._isConnectionOwner = false;
            this.Init(connection, commandText, commandTimeout);
        }

        public DBHelper(string connectionString, string commandText, int commandTimeout)
        {
            T connection = new T();
            connection.ConnectionString = connectionString;
            this.Init(connection, commandText, commandTimeout);
        }

        public T Connection
        {
            get
            {
                return _connection;
            }
            set
            {
                _connection = value;
            }
        }

        public K Command
        {
            get { return _command; }
            set { _command = value; }
        }

        private void Init(T connection, string commandText, int commandTimeout)
        {
            this._connection = connection;
            // Only a Closed connection is opened, so a connection that is already open is used as
            // it is.
            if (this._connection.State == System.Data.ConnectionState.Closed)
            {
                this._connection.Open();
            }
            this._command = new K();
            this._command.Connection = connection;
            this._command.CommandText = commandText;
            // A timeout of zero or less leaves the provider's default in place.
            if (commandTimeout > 0)
            {
                this._command.CommandTimeout = commandTimeout;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        ~DBHelper()
        {
            // The finalizer passes false, which releases nothing, because all cleanup runs through
            // Dispose().
            Dispose(false);
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.Command != null)
                {
                    ((Component)(this.Command)).Dispose();
                }

                // The ownership flag means only connections built from a connection string are
                // closed here.
                if (this.Connection != null && _isConnectionOwner)
                {
                    this.Connection.Close();
                    this.Connection.Dispose();
                    this.Connection = null;
                }
            }
        }
    }
}
