using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
class TW : StringWriter { public override void WriteLine(string v) => base.WriteLine(DateTime.Now.ToString("ss.fff") + " " + v); }
public class SpaceDebugTmp
{
    static string Path(Transform t) => t == null ? "" : Path(t.parent) + "/" + t.name;
    [Fact]
    public void Dbg()
    {
        var err = new TW(); System.Console.SetError(err);
        var log = new StringWriter();
        Player.Play(null, () =>
        {
            Player.Agree();
            Shell.Run("type nameField Dbg");
            Shell.Until("OK (disabled)", 10, false);
            Shell.Run("click regConfButton");
            Shell.Until("Bind account to your e-mail", 60);
            string Rows() => string.Join(",", EngineLoop.AllObjects.Select(g => g.GetComponent<ShipWay>()).Where(w => w != null).Select(w => w.ID + (w.gameObject.activeInHierarchy ? "+" : "-") + Path(w.transform))) + " SP:" + string.Join(",", EngineLoop.AllObjects.Select(g => g.GetComponent<ShipPointers>()).Where(w => w != null).Select(w => Path(w.transform)));
            foreach (var l in File.ReadAllLines("/tmp/spx/j12d.txt").Skip(8).Take(32))
            {
                Console.Error.WriteLine("#### " + l);
                log.WriteLine(l + " " + Shell.Run(l) + " rows " + Rows());
            }
        });
        File.WriteAllText("/tmp/spdbg.txt", log.ToString()); File.WriteAllText("/tmp/spdbgerr.txt", err.ToString());
    }
}
