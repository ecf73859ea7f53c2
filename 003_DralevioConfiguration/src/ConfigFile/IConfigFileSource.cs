/*
 * Describes a configuration source that lives in a file and keeps numbered backups. Reads take an
 * id, so the current file or a backup can be opened as a stream or text reader, or read whole into
 * bytes. Backups can be created, copied over the current file or renamed to a new naming scheme.
 * New content is written from a stream, a byte array, or through a writer this source creates.
 */
namespace Dralevio.Configuration.ConfigFile
{
    using System.IO;
    using System.Text;

    public interface IConfigFileSource : IConfigurationSource
    {
        string      BackupNameScheme        {get; set;}
        int         CurrentReadFileId       {get; set;}
        string      FullFileName            {get; set;}
        int         NumberOfBackups         {get; set;}
        Encoding    Encoding                {get; set;}

        void        CopyBackupToCurrent(int ai_BackupId);
        /// <summary>
        /// The parameterless extension overloads call this method, OpenTextReader and ReadFile with
        /// id 0.
        /// </summary>
        Stream      OpenRead(int ai_Id);
        TextReader  OpenTextReader(int ai_Id);        
        byte[]      ReadFile(int ai_Id);
        void        RenameBackups(string as_NewBackupNameScheme);
        void        RenameFile(string as_NewFullFileName);

        Stream      CreateWrite();
        TextWriter  CreateTextWriter();
        void        CreateBackup();
        void        WriteNew(Stream source);
        void        WriteNewFile(byte[] ak_Bytes);
    }
}
