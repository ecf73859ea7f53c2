/*
 * Contract for where a configuration is stored. It exposes descriptions of its readers and a
 * single element writer, plus hooks named to run before and after each read and each write.
 */
namespace Dralevio.Configuration
{
    using System.Collections.Generic;
    using Dralevio.Configuration.ReaderWriter;

    public interface IConfigurationSource
    {
        IEnumerable<k_ReaderInfo>               ReaderInfos {get;}
        IConfigurationElementWriter             Writer      {get;}

        void                                    PreRead();
        void                                    PreWrite();
        void                                    PostRead();
        void                                    PostWrite();
    }
}
