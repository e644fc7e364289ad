/*
 * Holds one integer file ID paired with a file name; the constructor sets both, and either
 * property can be reassigned later.
 */
namespace Agilent.ObtPhysics
{
    public class FileIDAndNameMapping
    {
        public int FileID
        {
            set;
            get; 
        }
        public string FileName
        {
            set;
            get;
        }
        public FileIDAndNameMapping(int fileID, string fileName)
        {
            // Both values are stored as given, unchecked, so a null name or a negative ID is kept.
            this.FileID = fileID;
            this.FileName = fileName;
        }
    }
}
