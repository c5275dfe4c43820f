using System;
using PTEntityModel;

namespace TelreVo.Common
{
    /// <summary>
    /// Base of the data access classes: one context on the client database
    /// </summary>
    public class BaseDA : IDisposable
    {
        public PTEntities PTDB { get; private set; }

        public BaseDA()
        {
            PTDB = new PTEntities();
        }

        public void Dispose()
        {
            PTDB.Dispose();
        }
    }
}
