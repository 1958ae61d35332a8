/*
 * Saves one timestamp as an 8-byte long followed by six 4-byte ints, 32 bytes in all; read skips
 * the six ints and write fills them with zeros, keeping the layout fixed.
 */
using System.IO;

namespace app {
  public class SystemData {
    public long treasureDatetime { get; set; }

    public void read( BinaryReader reader ) {
      treasureDatetime = reader.ReadInt64();
      reader.ReadInt32();
      reader.ReadInt32();
      reader.ReadInt32();
      reader.ReadInt32();
      reader.ReadInt32();
      reader.ReadInt32();
    }

    public void write( BinaryWriter writer ) {
      writer.Write( treasureDatetime );
      writer.Write( 0 );
      writer.Write( 0 );
      writer.Write( 0 );
      writer.Write( 0 );
      writer.Write( 0 );
      writer.Write( 0 );
    }
  }
}
