/*
 * Event data that carries the single file being added, extending the general file-adding event
 * arguments.
 */
using System;

namespace Sytemex.Converter.UI.Model
{
  public class AddingCurrentFileEventArgs: AddingFilesEventArgs
  {
    private FileForConvert _file;

    public FileForConvert File 
    {
      get { return _file; }
    }

    public AddingCurrentFileEventArgs(FileForConvert file)
    {
      _file = file;
    }
  }
}
