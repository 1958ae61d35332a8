/*
 * Each instance manages one save file with a fixed payload size, serializing through a reusable
 * buffer that also keeps the last image for cloud upload. save writes the payload plus an FNV-1a
 * checksum to the temp file and marks a swap as pending. swap, called later, copies or moves the
 * temp file over the real file, and load runs any pending swap first. Errors during writing or
 * swapping set fatalError and errorLog instead of throwing. load throws on a corrupt file, and
 * recovery restores the real file from a valid temp file.
 */
using System;
using System.IO;

namespace app
{
    // 固定長のバイナリセーブファイル
    // ファイル = 中身(size バイト) + チェックサム(4 バイト)
    // save は一時ファイル(path.tmp)に書き、swap(毎フレームの後処理)で正規ファイルへ移す。
    // 正規ファイルが壊れていれば recovery で一時ファイルから戻す。
    // 非同期セーブ(immediate=false)の書き込み中は次の save を受け付けない(false を返す)
    public class Save
    {
        string path { get; }
        string tempPath => path + ".tmp";
        int size { get; }

        //true: 消えてもよいデータ(中断データ)。swap で一時ファイルを残さない
        bool discardable { get; }

        //最後に読み書きした中身(クラウドセーブにそのまま送る)
        public byte[] bufferI { get; set; }

        //書き込みに失敗した
        public bool fatalError { get; set; }
        public string errorLog { get; set; } = string.Empty;

        //一時ファイルの書き込みが終わり、正規ファイルへの移動待ち
        bool pendingSwap { get; set; }
        //一時ファイルを残す(SaveOption.Normal: ファイルコピーあり)
        bool keepCopy { get; set; }

        public Save(string path, int size, bool discardable)
        {
            this.path = path;
            this.size = size;
            this.discardable = discardable;
            // The buffer has its full size from the start. The MemoryStream over it cannot grow,
            // so a write past size throws and is recorded by setError.
            bufferI = new byte[size];
        }

        public bool save(bool immediate, SaveData data, int saveOption)
        {
            byte[] image;
            try
            {
                using (var stream = new MemoryStream(bufferI, true))
                using (var writer = new BinaryWriter(stream))
                {
                    // The buffer is reused without clearing, so bytes that data.write does not
                    // reach keep their earlier contents.
                    data.write(writer, saveOption);
                }
                image = withChecksum(bufferI);
            }
            catch (Exception e)
            {
                setError(e);
                // Returns true even after a failure, so callers must check fatalError.
                return true;
            }

            // Example: a non-discardable file with option 0, or with the Normal bit set, keeps its
            // temp copy. A discardable file never keeps one.
            keepCopy = !discardable && (saveOption == 0 || (saveOption & (int)AppSaveData.SaveOption.Normal) != 0);
            // 書き込みはその場で行う（非同期の指定でもフレーム内に終わる大きさ）。正規ファイルへの移動は swap で。
            write(image);
            return true;
        }

        void write(byte[] image)
        {
            try
            {
                var dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                // The real file is untouched here, so a failure mid-write leaves the previous save
                // intact.
                File.WriteAllBytes(tempPath, image);
                pendingSwap = true;
            }
            catch (Exception e)
            {
                setError(e);
            }
        }

        void setError(Exception e)
        {
            fatalError = true;
            errorLog = e.ToString();
        }

        //一時ファイルを正規ファイルにする(書き込み中なら次の機会に)
        public void swap()
        {
            if (!pendingSwap)
            {
                return;
            }
            // The flag is cleared before trying, so a failed copy or move is not retried on the
            // next call.
            pendingSwap = false;
            try
            {
                if (keepCopy)
                {
                    File.Copy(tempPath, path, true);
                }
                else
                {
                    // Move removes the temp file, so recovery has nothing to restore from
                    // afterwards.
                    File.Move(tempPath, path, true);
                }
            }
            catch (Exception e)
            {
                setError(e);
            }
        }

        //読み込み。ファイルがなければ false、壊れていれば例外
        public bool load(SaveData data)
        {
            // Any pending temp data is promoted first, so a load right after a save sees the new
            // data.
            swap();
            if (!File.Exists(path))
            {
                return false;
            }
            var image = File.ReadAllBytes(path);
            // A wrong length and a checksum mismatch both count as a corrupt file.
            if (!isValid(image))
            {
                throw new InvalidDataException("broken save file: " + path);
            }
            // Only the payload is copied. The trailing checksum stays out of bufferI.
            Array.Copy(image, bufferI, size);
            read(data);
            return true;
        }

        void read(SaveData data)
        {
            using (var stream = new MemoryStream(bufferI, false))
            using (var reader = new BinaryReader(stream))
            {
                data.read(reader);
            }
        }

        //一時ファイルから正規ファイルを戻す
        public bool recovery()
        {
            // The temp file must pass the same length and checksum test as the real file.
            if (!File.Exists(tempPath) || !isValid(File.ReadAllBytes(tempPath)))
            {
                return false;
            }
            File.Copy(tempPath, path, true);
            return true;
        }

        public void delete()
        {
            pendingSwap = false;
            fatalError = false;
            errorLog = string.Empty;
            if (File.Exists(path)) File.Delete(path);
            if (File.Exists(tempPath)) File.Delete(tempPath);
            // A fresh zeroed buffer replaces the old image.
            bufferI = new byte[size];
        }

        //外から受け取った中身(クラウドのデータ)で上書きして読み込む
        public void overwrite(byte[] image, SaveData data)
        {
            var buffer = new byte[size];
            // Shorter input is zero-padded and longer input is truncated to size. Example: size
            // 100 with 60 bytes of input leaves bytes 60 to 99 as zero.
            Array.Copy(image, buffer, System.Math.Min(size, image.Length));
            var file = withChecksum(buffer);
            File.WriteAllBytes(tempPath, file);
            // The file is written through the temp file and copied at once, bypassing swap. Any
            // pending swap is dropped.
            File.Copy(tempPath, path, true);
            pendingSwap = false;
            bufferI = buffer;
            read(data);
        }

        byte[] withChecksum(byte[] buffer)
        {
            var image = new byte[size + 4];
            Array.Copy(buffer, image, size);
            BitConverter.GetBytes(checksum(buffer, size)).CopyTo(image, size);
            return image;
        }

        bool isValid(byte[] image)
        {
            // The checksum covers only the first size bytes, which is the payload.
            return image.Length == size + 4 && BitConverter.ToUInt32(image, size) == checksum(image, size);
        }

        //FNV-1a
        static uint checksum(byte[] data, int length)
        {
            uint h = 2166136261;
            for (int i = 0; i < length; i++)
            {
                // The multiplication wraps modulo 2^32 in the default unchecked context.
                h = (h ^ data[i]) * 16777619;
            }
            return h;
        }
    }
}
