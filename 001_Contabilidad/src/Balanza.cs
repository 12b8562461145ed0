/*
 * Defines two data holders: a result record with a message, an integer error code and an XML text,
 * and a balance record with header strings plus a list of nested account rows, each carrying an
 * opening balance, a debit, a credit and a closing balance as text. Every string starts empty and
 * the list starts empty, so a new object exposes no null until it is disposed. Each class uses the
 * same Dispose pattern. A guard flag makes disposal run once, the managed path sets the properties
 * to null, and every first disposal also forces a garbage collection.
 */
using System;
using System.Collections.Generic;

namespace Contabilidad
{
    public class RespuestaInterna : IDisposable
    {
        private bool disposed = false;
        public String _mensajeInterno { get; set; }
        public int _codigoError { get; set; }
        public String _xml { get; set; }

        /// <summary>
        /// The finalizer passes false, so only the flag is set and a collection forced; the
        /// properties keep whatever values they held.
        /// </summary>
        ~RespuestaInterna()
        {
            Dispose(false);
        }

        public RespuestaInterna()
        {
            _codigoError = 0;
            _mensajeInterno = "";
            _xml = "";
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Runs its body at most once per instance, because the flag turns any later call into a
        /// no-op. After the managed path the message and XML read as null rather than empty, so
        /// callers must not read them after disposal.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    _codigoError = 0;
                    _mensajeInterno = null;
                    _xml = null;
                }
                GC.Collect();
                disposed = true;
            }
        }
    }

    /// <summary>
    /// Unlike RespuestaInterna it declares no finalizer, so Dispose(false) is never reached and
    /// cleanup happens only through an explicit Dispose call.
    /// </summary>
    class Balanza: IDisposable
    {
        private bool disposed = false;
        public String _Version {get; set;}
        public String _RFC { get; set; }
        public String _Mes { get; set; }
        public String _Anio { get; set; }
        public String _TipoEnvio { get; set; }
        public String _FechaModBal { get; set; }
        public String _Sello { get; set; }
        public String _noCertificado { get; set; }
        public String _Certificado { get; set; }
        public List<Ctas> _ctas { get; set; }

        public Balanza()
        {
            // _Version is the only header value with a non-empty default; every other one stays
            // empty until a caller sets it.
            _Version = "1.1";
            _RFC = "";
            _Mes = "";
            _Anio = "";
            _TipoEnvio = "";
            _FechaModBal = "";
            _Sello = "";
            _noCertificado = "";
            _Certificado = "";
            _ctas = new List<Ctas>();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    _Version = null;
                    _RFC = null;
                    _Mes = null;
                    _Anio = null;
                    _TipoEnvio = null;
                    _FechaModBal = null;
                    _Sello = null;
                    _noCertificado = null;
                    _Certificado = null;
                    // Drops the reference to the account list without calling Dispose on the Ctas
                    // rows it holds; any later Add on _ctas throws NullReferenceException.
                    _ctas = null;
                }
                disposed = true;
                GC.Collect();
            }
        }

        /// <summary>
        /// All five values of a row, including both balances, are strings, so no arithmetic, sign
        /// or format check happens in this type.
        /// </summary>
        public class Ctas: IDisposable
        {
            private bool disposed = false;
            public String _NumCta { get; set; }
            public String _SaldoIni { get; set; }
            public String _Debe { get; set; }
            public String _Haber { get; set; }
            public String _SaldoFin { get; set; }

            public Ctas()
            {
                _Debe = "";
                _Haber = "";
                _NumCta = "";
                _SaldoFin = "";
                _SaldoIni = "";
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                if (!disposed)
                {
                    if (disposing)
                    {
                        _Debe = null;
                        _Haber = null;
                        _NumCta = null;
                        _SaldoFin = null;
                        _SaldoIni = null;
                    }
                    disposed = true;
                    GC.Collect();
                }
            }
        }
    }
}
