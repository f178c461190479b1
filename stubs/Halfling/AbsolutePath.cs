// A small replacement of the Halfling utility library, written from its callers in src/.
using System.IO;

namespace Halfling
{
	/// <summary>A file path made absolute (against the working directory) when created.</summary>
	public class AbsolutePath
	{
		readonly string _path;

		public AbsolutePath(string path)
		{
			_path = Path.GetFullPath(path);
		}
		/// <summary>The file name with its extension, e.g. "My Ship.ship".</summary>
		public string Filename { get { return Path.GetFileName(_path); } }
		/// <summary>The file name without its extension, e.g. "My Ship".</summary>
		public string FilenameWithoutExtension { get { return Path.GetFileNameWithoutExtension(_path); } }
		public static explicit operator string(AbsolutePath path) { return path._path; }
	}
}
