/*
 * Immutable process name and path. The icon is extracted from the path the first time Image is
 * read and cached after that. If the extraction returns null, it is attempted again on the next
 * read.
 */
using System.IO;

using Draberia.Services;

using view = System.Windows.Media.Imaging;

namespace Draberia.Model
{
    public class ProcessData
    {
        readonly string _name;
        readonly string _path;
        view::BitmapSource _image;

        public ProcessData(string name, string path)
        {
            _name = name;
            _path = path;
        }
        public string Name => _name;
        public string Path => _path;

        public view::BitmapSource Image
        {
            get
            {
                if (_image == null)
                {
                    _image = ImagingService.LoadIconFromAssembly(_path);
                }

                return _image;
            }
        }
    }
}
