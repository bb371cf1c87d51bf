// Stand-in for SourceAFIS's ISO template export. It is not SourceAFIS's code: it writes a FingerprintTemplate
// in the record layout of ISO/IEC 19794-2:2005 (finger minutiae format), a public standard.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SourceAFIS.API
{
    public static class IsoRecord
    {
        /// <summary>A record with one finger view and no extended data: 24 + 4 + 6 per minutia + 2 bytes.</summary>
        public static byte[] Write(FingerprintTemplate template)
        {
            var m = template.Minutiae;
            var b = new List<byte>(Encoding.ASCII.GetBytes("FMR\0 20\0"));
            void U16(int v) { b.Add((byte)(v >> 8)); b.Add((byte)v); }
            int total = 30 + 6 * m.Count, pixelsPerCm = (template.Dpi * 100 + 127) / 254;
            U16(total >> 16);
            U16(total);
            U16(0); // capture equipment: no certification, device type unknown
            U16(template.Width);
            U16(template.Height);
            U16(pixelsPerCm);
            U16(pixelsPerCm);
            b.Add(1); // finger views
            b.Add(0); // reserved
            b.Add(0); // finger position: unknown
            b.Add(0); // view 0, impression: live-scan plain
            b.Add((byte)(m.Count == 0 ? 0 : m.Average(x => x.Quality)));
            b.Add((byte)m.Count);
            foreach (var x in m)
            {
                U16((x.Ending ? 1 << 14 : 2 << 14) | x.X);
                U16(x.Y);
                b.Add(x.Angle);
                b.Add(x.Quality);
            }
            U16(0); // extended data length
            return b.ToArray();
        }
    }
}
