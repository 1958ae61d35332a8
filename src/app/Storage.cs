/*
 * Holds a list of items and saves it as a count followed by each item's type as an int and then
 * its own data. read clears the list and uses each stored type to create the item before it reads
 * its data, so the order must match write.
 */
using System.IO;
using System.Collections.Generic;

namespace app {
  public class Storage {
    public System.Collections.Generic.List<ItemData> items { get; private set; } = new System.Collections.Generic.List<ItemData>();

    public void read( BinaryReader reader ) {
      items.Clear();
      var count = reader.ReadInt32();
      for ( var i = 0; i < count; i++ ) {
        var item = ItemData.createItemData( (ItemData.ItemType)reader.ReadInt32() );
        item.read( reader );
        items.Add( item );
      }
    }
    
    public void write( BinaryWriter writer ) {
      writer.Write( items.Count );
      foreach ( var item in items ) {
        writer.Write( (int)item.type );
        item.write( writer );
      }
    }
  }
}
