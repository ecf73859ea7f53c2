/*
 * Stores numbered backups: writes go in without an id, while existence checks, reads and restores
 * address a backup by its int id.
 */
using System.IO;



namespace Dralevio.Common
{
public interface IBackupSource
{
int Capacity { get; set; }

bool Exists(int backupId);

void Backup();
void Restore(int backupId);

Stream OpenRead(int id);
void Read (int id, Stream destination);
byte[] Read (int id);

Stream OpenWrite ();
void Write(Stream source);
void Write(byte[] source);
} // interface IBackupSource



} // namespace Dralevio.Common
