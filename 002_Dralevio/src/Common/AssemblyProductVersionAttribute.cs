using System;

namespace Dralevio.Common
{
    /// Versions are writtne as YY.WW. YY is fully specifyable two digit numeric year, WW
    /// is an arithmetic number WW of 52 weeks per year cycle. Weeks count starts at 
    /// 00 in January irrespectively of the actual date for beginning of the year, but this
    /// means that 52-53r'th week ocasionally overlaps with 1'st week in January.
    /// Zero Major number is supported
    /// EXAMPLE: 11.0 - start of 2011, 11.1 - second week of January, 2011, 11.30 - 30'th week of the year,
    ///          12.0 - first week of January, 2012
    /// Versions of assembly paired with AssemblyFileVersionAttribute in the form YY.WW.BUILD.REVISION
    /// where BUILD - number of builds attemped this very week and REVISION number of main 
    /// repository has build skipped. When AssemblyFileVersionAttribute is absent, e.g.
    /// BUILD and REVISION set to 0.
    ///
    /// Version allows to represent true compatibility of the client application as long as
    /// mixing versions across components is concerned when only Major.Minor match is taken
    /// into account.
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
    public sealed class AssemblyProductVersionAttribute : Attribute
    {
        readonly string ms_Version;
        
        /// <summary>
        /// The string is stored as given, without parsing or validating its format.
        /// </summary>
        public AssemblyProductVersionAttribute(string as_Version) 
        {
            ms_Version = as_Version;
        }
        
        /// Returns full version string in the form YY.WW and additional contents afterwards,
        /// but version is guaranteed at the head of the string
        public string Version
        {
            get {return ms_Version;}
        }
    }
}
