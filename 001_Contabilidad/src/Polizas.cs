/*
 * Models a nested tree of accounting entries. A Polizas header holds request and certificate
 * strings and a list of Poliza entries, each Poliza holds a list of Transaccion lines, and each
 * Transaccion holds six lists of supporting records: CompNal, CompNalOtr, CompExt, Cheque,
 * Transferencia and OtrMetodoPago. Constructors and initializers set every string to empty and
 * every list to a new empty list, so a tree can be built by adding to the lists without null
 * checks. Every class except CompNalOtr uses the same run-once Dispose pattern, which sets
 * properties to null on the managed path and forces a garbage collection. No parent disposes its
 * children.
 */
using System;
using System.Collections.Generic;

namespace Contabilidad
{
    /// <summary>
    /// _TipoSolicitud, _NumOrden and _NumTramite sit beside the RFC and period strings; nothing in
    /// this class requires any of them to be filled.
    /// </summary>
    class Polizas: IDisposable
    {
        private Boolean disposed=false;
       public String _Version {get; set;}
       public String _RFC { get; set; }
       public String _Mes { get; set; }
       public String _Anio {get; set;}
       public String _TipoSolicitud {get; set;}
       public String _NumOrden {get; set;}
       public String _NumTramite {get; set;}
       public String _Sello {get; set;}
       public String _noCertificado {get; set;}
       public String _Certificado {get; set;}
       /// <summary>
       /// The constructor creates this list empty, and neither the constructor nor Dispose replaces
       /// it or sets it to null; entries are added by callers.
       /// </summary>
       public List<Poliza> _poliza { get; set; }

       public Polizas()
       {
           _Version = "1.1";
           _RFC = "";
           _Mes = "";
           _Anio = "";
           _TipoSolicitud = "";
           _NumOrden = "";
           _NumTramite = "";
           _Sello = "";
           _noCertificado = "";
           _Certificado = "";
           _poliza = new List<Poliza>();
       }

       /// <summary>
       /// The finalizer calls Dispose(false), which only sets the flag and forces a collection.
       /// </summary>
       ~Polizas()
       {
           Dispose(false);
       }

       public void Dispose()
       {
          Dispose(true);
          GC.SuppressFinalize(this);
       }
             
       /// <summary>
       /// The managed path sets the RFC, period, request and certificate strings to null but leaves
       /// _Version and the _poliza list in place, so both stay readable after disposal.
       /// </summary>
       protected virtual void Dispose(Boolean disposing)
       {
           if (!disposed)
           {
               if (disposing)
               {
                   _RFC = null;
                   _Mes = null;
                   _Anio = null;
                   _TipoSolicitud = null;
                   _NumOrden = null;
                   _NumTramite= null;
                   _Sello = null;
                   _noCertificado = null;
                   _Certificado = null;
               }
               disposed = true;
               GC.Collect();
           }
       }
    }

    /// <summary>
    /// One entry, identified by _NumUnIdenPol, with a date and a concept held as text and its lines
    /// in _transaccion.
    /// </summary>
    class Poliza: IDisposable
    {
        private Boolean disposed = false;
        public String _NumUnIdenPol {get; set;}
        public String _Fecha {get; set;}
        public String _Concepto {get; set;}
        /// <summary>
        /// Lines belong to an entry only through this list; Transaccion holds no reference back to
        /// its Poliza.
        /// </summary>
        public List<Transaccion> _transaccion { get; set; }

        public void Dispose()
        {
          Dispose(true);
          GC.SuppressFinalize(this);
        }

        public Poliza()
        {
            _Concepto = "";
            _Fecha = "";
            _NumUnIdenPol = "";
            _transaccion = new List<Transaccion>();

        }

        ~Poliza()
        {
            Dispose(false);
        }
               
        /// <summary>
        /// Sets only the three strings to null; _transaccion keeps its Transaccion objects, and
        /// none of them is disposed here.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    _Concepto = null;
                    _Fecha = null;
                    _NumUnIdenPol = null;
                }
                GC.Collect();
                disposed = true;
            }
        }
    }

    /// <summary>
    /// One line of an entry. It has an account number and description, a concept, and debit and
    /// credit amounts as strings, plus six independent lists of supporting records; a line may
    /// carry any mix of them, including none.
    /// </summary>
    class Transaccion: IDisposable
    {
        private Boolean disposed = false;
        public String _NumCta {get; set;}
        public String _DesCta {get; set;}
        public String _Concepto {get; set;}
        public String _Debe {get; set;}
        public String _Haber {get; set;}
        public List<CompNal> _compNal { get; set; }
        public List<CompNalOtr> _compNalOtr { get; set; }
        public List<CompExt> _compExt { get; set; }
        public List<Cheque> _cheque { get; set; }
        public List<Transferencia> _transferencia { get; set; }
        public List<OtrMetodoPago> _otrMetodoPago { get; set; }

        /// <summary>
        /// All six lists start empty, so callers can call Add directly on a new instance.
        /// </summary>
        public Transaccion()
        {
            _Concepto = "";
            _Debe = "";
            _DesCta = "";
            _Haber = "";
            _NumCta = "";            
            _compNal = new List<CompNal>();
            _compNalOtr = new List<CompNalOtr>();
            _compExt = new List<CompExt>();
            _cheque = new List<Cheque>();
            _transferencia = new List<Transferencia>();
            _otrMetodoPago = new List<OtrMetodoPago>();
        }

        ~Transaccion()
        {
           Dispose(false);
        }

        public void Dispose()
        {
          Dispose(true);
          GC.SuppressFinalize(this);
        }
                
        /// <summary>
        /// Sets all six list references to null without disposing their items; after this, any Add
        /// on one of those lists throws NullReferenceException.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    _Concepto = null;
                    _Debe = null;
                    _DesCta = null;
                    _Haber = null;
                    _NumCta = null;
                    _compNal = null;
                    _compNalOtr = null;
                    _compExt = null;
                    _cheque = null;
                    _transferencia = null;
                    _otrMetodoPago = null;
                }
                GC.Collect();
                disposed = true;
            }
        }
    }

    /// <summary>
    /// Supporting record keyed by _UUID_CFDI and an RFC. _MontoTotal, _Moneda and _TipCamb are
    /// text, so whoever reads them has to parse the amount and exchange rate.
    /// </summary>
    class CompNal: IDisposable
    {
        private bool disposed = false;
        public String _UUID_CFDI { get; set; }
        public String _RFC { get; set; }
        public String _MontoTotal { get; set; }
        public String _Moneda { get; set; }
        public String _TipCamb { get; set; }

        public CompNal()
        {
            _UUID_CFDI = "";
            _RFC = "";
            _MontoTotal = "";
            _Moneda = "";
            _TipCamb = "";
        }

        ~CompNal()
        {
            Dispose(false);
        }

        public void Dispose()
        {
           Dispose(true);
           GC.SuppressFinalize(this);
        }
                
        protected virtual void Dispose(Boolean disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    _UUID_CFDI = null;
                    _RFC = null;
                    _MontoTotal = null;
                    _Moneda = null;
                    _TipCamb = null;
                }
                disposed = true;
                GC.Collect();
            }
        }
    }
    
    /// <summary>
    /// Domestic voucher that is not a CFDI (CFD, CBB), identified by serie, folio and RFC. Amounts
    /// are held as text, as in CompNal.
    /// </summary>
    class CompNalOtr
    {
        /// <summary>
        /// Uses property initializers instead of a constructor and has no Dispose, so its values
        /// are never reset to null; each one stays empty until it is set.
        /// </summary>
        public String _CFD_CBB_Serie { get; set; } = "";
        public String _CFD_CBB_NumFol { get; set; } = "";
        public String _RFC { get; set; } = "";
        public String _MontoTotal { get; set; } = "";
        public String _Moneda { get; set; } = "";
        public String _TipCamb { get; set; } = "";
    }

    /// <summary>
    /// Holds _NumFactExt and _TaxID where CompNal holds _UUID_CFDI and _RFC; the amount, currency
    /// and exchange rate are text, as in the other voucher types.
    /// </summary>
    class CompExt: IDisposable
    {
        private bool disposed = false;
        public String _NumFactExt { get; set; }
        public String _TaxID { get; set; }
        public String _MontoTotal { get; set; }
        public String _Moneda { get; set; }
        public String _TipCamb { get; set; }

        ~CompExt()
        {
            Dispose(false);
        }

        public CompExt()
        {
            _TipCamb = "";
            _TaxID = "";
            _NumFactExt = "";
            _MontoTotal = "";
            _Moneda = "";
        }

        public void Dispose()
        {
           Dispose(true);
           GC.SuppressFinalize(this);
        }
        
        protected virtual void Dispose(Boolean disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    _TipCamb = null;
                    _TaxID = null;
                    _NumFactExt = null;
                    _MontoTotal = null;
                    _Moneda = null;
                }
                disposed = true;
                GC.Collect();
            }
        }
    }

    /// <summary>
    /// Keeps _BanEmisNal and _BanEmisExt side by side. Both start empty, and nothing here requires
    /// that exactly one of them is set. It declares no finalizer, so Dispose(bool) runs only from
    /// an explicit Dispose call.
    /// </summary>
    class Cheque: IDisposable
    {
        private bool disposed = false;
        public String _Num { get; set; }
        public String _BanEmisNal { get; set; }
        public String _BanEmisExt { get; set; }
        public String _CtaOri { get; set; }
        public String _Fecha { get; set; }
        public String _Benef { get; set; }
        public String _Monto { get; set; }
        public String _Moneda { get; set; }
        public String _TipCamb { get; set; }
        public String _RFC { get; set; }

        public Cheque()
        {
            _BanEmisExt = "";
            _BanEmisNal = "";
            _Benef = "";
            _CtaOri = "";
            _Fecha = "";
            _Moneda = "";
            _Monto = "";
            _Num = "";
            _TipCamb = "";
            _RFC = "";
        }

        public void Dispose()
        {
           Dispose(true);
           GC.SuppressFinalize(this);
        }
        
        protected virtual void Dispose(Boolean disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    _BanEmisExt = null;
                    _BanEmisNal = null;
                    _Benef = null;
                    _CtaOri = null;
                    _Fecha = null;
                    _Moneda = null;
                    _Monto = null;
                    _Num = null;
                    _TipCamb = null;
                    _RFC = null;
                }
                disposed = true;
                GC.Collect();
            }
        }
    }

    /// <summary>
    /// Pairs an origin account and a destination account, each with a domestic and a foreign bank
    /// field. All twelve values start empty, none is validated here, and, as with Cheque, no
    /// finalizer is declared.
    /// </summary>
    class Transferencia: IDisposable
    {
        private bool disposed = false;
        public String _CtaOri { get; set; }
        public String _BancoOriNal { get; set; }            
        public String _BancoOriExt { get; set; }
        public String _CtaDest { get; set; }            
        public String _BancoDestNal { get; set; }
        public String _BancoDestExt { get; set; }
        public String _Fecha { get; set; }
        public String _Benef { get; set; }
        public String _RFC { get; set; }
        public String _Monto { get; set; }
        public String _Moneda { get; set; }
        public String _TipCamb { get; set; }

        public Transferencia()
        {
            _BancoDestExt = "";
            _BancoDestNal = "";
            _BancoOriExt = "";
            _BancoOriNal = "";
            _Benef = "";
            _CtaDest = "";
            _CtaOri = "";
            _Fecha = "";
            _Moneda = "";
            _Monto = "";
            _RFC = "";
            _TipCamb = "";
        }

        public void Dispose()
        {
           Dispose(true);
           GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    _BancoDestExt = null;
                    _BancoDestNal = null;
                    _BancoOriExt = null;
                    _BancoOriNal = null;
                    _Benef = null;
                    _CtaDest = null;
                    _CtaOri = null;
                    _Fecha = null;
                    _Moneda = null;
                    _Monto = null;
                    _RFC = null;
                    _TipCamb = null;
                }
                disposed = true;
                GC.Collect();
            }
        }
    }

    /// <summary>
    /// Record whose payment method is held as text in _MetPagoPol, next to a date, beneficiary, RFC
    /// and amount. Like Cheque and Transferencia it has no finalizer, so disposal happens only on
    /// an explicit call.
    /// </summary>
    class OtrMetodoPago: IDisposable
    {
        private bool disposed = false;
        public String _MetPagoPol { get; set; }
        public String _Fecha { get; set; }
        public String _Benef { get; set; }
        public String _RFC { get; set; }
        public String _Monto { get; set; }
        public String _Moneda { get; set; }
        public String _TipCamb { get; set; }

        public OtrMetodoPago()
        {
            _Benef = "";
            _Fecha = "";
            _MetPagoPol = "";
            _Moneda = "";
            _Monto = "";
            _RFC = "";
            _TipCamb = "";
        }

        public void Dispose()
        {
           Dispose(true);
           GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// As in every Dispose(bool) in this file, a second call finds the flag set and returns
        /// without forcing another collection.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    _Benef = null;
                    _Fecha = null;
                    _MetPagoPol = null;
                    _Moneda = null;
                    _Monto = null;
                    _RFC = null;
                    _TipCamb = null;
                }
                disposed = true;
                GC.Collect();
            }
        }
    }

}
