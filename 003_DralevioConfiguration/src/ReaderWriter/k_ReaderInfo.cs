namespace Dralevio.Configuration.ReaderWriter
{
    /// <summary>
    /// One reader of a configuration source: a higher priority is read first, and a required
    /// reader that fails is an error.
    /// </summary>
    public class k_ReaderInfo
    {
        private IConfigurationElementReader mk_Reader;
        private bool                        mb_Required;
        private int                         mi_Priority;

        public k_ReaderInfo(IConfigurationElementReader ak_Reader, bool ab_Required, int ai_Priority)
        {
            mk_Reader   = ak_Reader;
            mb_Required = ab_Required;
            mi_Priority = ai_Priority;
        }

        public IConfigurationElementReader Reader
        {
            get {return mk_Reader;}
        }

        public bool Required
        {
            get {return mb_Required;}
        }

        public int Priority
        {
            get {return mi_Priority;}
        }
    }
}
