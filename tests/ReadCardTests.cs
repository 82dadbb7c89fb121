using System;
using ReadCardControl;
using Xunit;

public class ReadCardTests
{
    [Fact]
    public void TellsTheBrowserItIsSafeToScript()
    {
        IObjectSafe safe = new ReadCard();
        Guid iid = typeof(IObjectSafe).GUID;
        int supported = 0, enabled = 0;
        safe.GetInterfaceSafeOptions(ref iid, ref supported, ref enabled);
        Assert.Equal(1, supported);
        Assert.Equal(2, enabled);
    }
}
