using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zero.TelnoLio.Base;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class VersionListTests
{
    const string Server = "#version,7,0,0\n#config,gameVersionNum:3\n#pkg/p1.zip,aa,500,0\na.bytes,m1,100,1\nb.bytes,m2,200,1\nc.bytes,m3,300,1\nsnd.bytes,m4,400,1,2\n";

    [Fact]
    public void CollectsTheFilesThatDifferWithTheirByteTotal()
    {
        GameVersionMgr.Instance.InitLocalVersion("#version,6,0,0\na.bytes,m1,100,1\nb.bytes,old,200,1\n");
        GameVersionMgr.Instance.InitLoadVersion(Server);

        GameVersionMgr.Instance.CollectNeedToUpdateGameReses(out List<GameResVerEntry> files, out int bytes, 0, true);

        Assert.Equal(new[] { "b.bytes", "c.bytes", "snd.bytes" }, files.Select(f => f.filePath));
        Assert.Equal(900, bytes);
    }
}
