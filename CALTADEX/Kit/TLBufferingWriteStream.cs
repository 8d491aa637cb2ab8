using System;
using System.IO;

namespace CALTADEX.Kit
{
    public class TLBufferingWriteStream : System.IO.MemoryStream
    {
        System.Action<byte[]> _onclose;
        public TLBufferingWriteStream(System.Action<byte[]> onclose) : base()
        {
            _onclose = onclose;
        }

        public override void Close()
        {
            // GetBuffer can be larger than the written data, so only Length bytes are copied
            // before the callback receives them. Only the first Close delivers them: a closed
            // stream has no Length.
            if (CanRead)
            {
                var dst = new byte[this.Length];
                Array.Copy(GetBuffer(), dst, this.Length);
                _onclose(dst);
            }
            base.Close();
        }
    }

}
