namespace Dralevio.Configuration
{
    using System.Collections.Generic;
    using Dralevio.Configuration.ReaderWriter;

    /// <summary>
    /// Holds the readers a configuration is read from and the writer it is written to. The Pre and
    /// Post hooks do nothing here; derived sources may override them.
    /// </summary>
    public class k_ConfigurationSource : IConfigurationSource
    {
        private List<k_ReaderInfo>          mk_ReaderInfos  = new List<k_ReaderInfo>();
        private IConfigurationElementWriter mk_Writer;

        public void AddReader(IConfigurationElementReader ak_Reader, bool ab_Required, int ai_Priority)
        {
            mk_ReaderInfos.Add(new k_ReaderInfo(ak_Reader, ab_Required, ai_Priority));
        }

        public void SetWriter(IConfigurationElementWriter ak_Writer)
        {
            mk_Writer = ak_Writer;
        }

        public IEnumerable<k_ReaderInfo> ReaderInfos
        {
            get {return mk_ReaderInfos;}
        }

        public IConfigurationElementWriter Writer
        {
            get {return mk_Writer;}
        }

        public virtual void PreRead()
        {
        }

        public virtual void PreWrite()
        {
        }

        public virtual void PostRead()
        {
        }

        public virtual void PostWrite()
        {
        }
    }
}
