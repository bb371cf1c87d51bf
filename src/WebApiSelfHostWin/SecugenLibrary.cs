using System.Collections.Generic;
using System.Linq;
using SecuGen;

namespace WebApiSelfHostWin
{
    /// <summary>The SecuGen readers, through the SecuGen SDK.</summary>
    public class SecugenLibrary
    {
        /// <summary>The attached readers whose names hold "SecuGen", the word the controller picks them by.</summary>
        public List<string> Load()
        {
            return SgReaders.Attached().Where(n => n.Contains("SecuGen")).ToList();
        }

        public Fingerprints Get(string name)
        {
            var fp = new Fingerprints();
            byte[] pixels;
            int width, height;
            if (SgReaders.Capture(name, out pixels, out width, out height) != SgReaders.Ok) fp.ErrMsg = "SecuGen: no reader named " + name;
            else fp.SetImage(pixels, width, height);
            return fp;
        }
    }
}
