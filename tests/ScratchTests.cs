using System.IO;
using System.Linq;
using Xunit;
namespace Tests
{
    public class ScratchTests
    {
        [Fact]
        public void scratch()
        {
            var save = "/tmp/i8/s3";
            if (Directory.Exists(save)) Directory.Delete(save, true);
            foreach (var f in Directory.GetFiles("/tmp/i8/s1")) File.Copy(f, Path.Combine(save0(save), Path.GetFileName(f)));
            var s = new Host.Session(save);
            var log = new System.Text.StringBuilder();
            foreach (var line in File.ReadAllLines("/tmp/i8/scratch.txt"))
            {
                if (line.StartsWith("dump")) { log.AppendLine(dump()); continue; }
                log.Append(s.run(line + "\n"));
            }
            File.WriteAllText("/tmp/i8/scratch.out", log.ToString());
        }
        static string save0(string d) { Directory.CreateDirectory(d); return d; }
        static string dump()
        {
            var sb = new System.Text.StringBuilder();
            var p = app.manager.GameManager.player;
            if (p != null) sb.AppendLine($"player pos={p.transform.position} hp={p.hp} mp={p.mp} guard={p.guardCount} state={p.getCurrentStateID()} portion={p.portionNum}");
            foreach (var e in UnityEngine.Object.FindObjectsOfType<app.Enemy>())
                sb.AppendLine($"enemy {e.name} pos={e.transform.position} hp={e.hp} state={e.getCurrentStateID()}");
            sb.AppendLine($"frame={UnityEngine.Time.frameCount}");
            return sb.ToString();
        }
    }
}
