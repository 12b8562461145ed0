/*
 * Holds an account catalog. It has header strings, a version that defaults to "1.1", and a list of
 * nested account entries, each with a grouping code, account number, description, parent account,
 * level and nature, all as text. New objects start with empty strings and an empty list. Disposal
 * runs once behind a flag, sets the header strings to null and forces a garbage collection. The
 * finalizer reaches the same method with false, which skips setting anything to null.
 */
using System;
using System.Collections.Generic;

namespace Contabilidad
{
    class Catalogo: IDisposable
    {
        private Boolean disposed = false;
         public String _Version {get; set;}
         public String _RFC {get; set;}
         public String _Mes {get; set;}
         public String _Anio {get; set;}
         public String _Sello {get; set;}
         public String _noCertificado {get; set;}
         public String _Certificado {get; set;}
         /// <summary>
         /// This Ctas is the type nested in Catalogo below, a different type from Balanza.Ctas
         /// despite the shared name.
         /// </summary>
         public List<Ctas> _Ctas {get; set;}

         public Catalogo()
         {
             _Version = "1.1";
             _RFC = "";
             _Mes = "";
             _Anio = "";
             _Sello = "";
             _noCertificado = "";
             _Certificado = "";
             _Ctas = new List<Ctas>();
         }

         ~Catalogo()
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
                // The managed path leaves _Ctas untouched, so the account list and its entries
                // stay reachable through the object after Dispose while every header string
                // becomes null.
                if (disposing)
                {
                    _Version = null;
                    _RFC = null;
                    _Mes = null;
                    _Anio = null;
                    _Sello = null;
                    _noCertificado = null;
                    _Certificado = null;
                }
                disposed = true;
                GC.Collect();
            }
        }
        
         /// <summary>
         /// _SubCtaDe and _Nivel are plain strings; nothing in this type links an entry to its
         /// parent entry or checks that the levels agree.
         /// </summary>
         public class Ctas: IDisposable
         {
            private Boolean disposed = false;
             public String _CodAgrup{get; set;}
             public String _NumCta {get; set;}
             public String _Desc {get; set;}
             public string _SubCtaDe { get; set; }
             public String _Nivel { get; set; }
             public String _Natur { get; set; }

             public Ctas()
             {
                 _CodAgrup = "";
                 _NumCta = "";
                 _Desc = "";
                 _SubCtaDe = "";
                 _Nivel = "";
                 _Natur = "";
             }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            
            /// <summary>
            /// A second call finds the flag set and returns at once, so the collection is forced
            /// only on the first call.
            /// </summary>
            protected virtual void Dispose(Boolean disposing)
            {
                if (!disposed)
                {
                    if (disposing)
                    {
                        _CodAgrup = null;
                        _NumCta = null;
                        _Desc = null;
                        _SubCtaDe = null;
                        _Nivel = null;
                        _Natur = null;
                    }
                    disposed = true;
                    GC.Collect();
                }
            }
         }
    }
}
