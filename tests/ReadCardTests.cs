/*
 * Tests the ReadCard control against a staged card. PutCard writes a text file of fields and a
 * solid-colour bitmap into a fresh temp folder, then sets SDTAPI_CARD to the text file's path.
 * Each test builds a control, calls OnTimer, then checks the string from Test() and the photo's
 * pixel. PutCard also changes the process's current directory, so all the tests share that state.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ReadCardControl;
using Xunit;

public class ReadCardTests
{
    const string Card = "110101199001011234,张三,男,汉,19900101,北京市东城区长安街1号,北京市公安局东城分局,20200101,20400101";

    // Makes a temp folder the current directory and puts a card in it: its fields, in ReadCard's order, and a photo of one colour.
    static string PutCard(string fields, Color colour)
    {
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        Directory.SetCurrentDirectory(dir);
        using (var photo = new Bitmap(102, 126))
        {
            using (var g = Graphics.FromImage(photo)) g.Clear(colour);
            photo.Save("card.bmp", System.Drawing.Imaging.ImageFormat.Bmp);
        }
        string[] f = fields.Split(',');
        // The lines are written in a different order from Card: name first, ID number fifth, then
        // the photo file name, ten lines in all.
        File.WriteAllLines("card.txt", new[] { f[1], f[2], f[3], f[4], f[0], f[5], f[6], f[7], f[8], "card.bmp" });
        Environment.SetEnvironmentVariable("SDTAPI_CARD", Path.Combine(dir, "card.txt"));
        return dir;
    }

    static Color Shown(ReadCard control)
    {
        // The pixel at (50,60) lies inside the 102x126 photo, so a solid fill gives exactly that
        // colour.
        return ((Bitmap)((PictureBox)control.Controls[0]).Image).GetPixel(50, 60);
    }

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

    [Fact]
    public void ReadsTheCardAndShowsItsPhoto()
    {
        string dir = PutCard(Card, Color.Red);
        var control = new ReadCard();
        control.OnTimer();
        // Test() is expected to return Card's fields in their original order, followed by dir
        // joined with photo.bmp.
        Assert.Equal(Card + "," + dir + "\\photo.bmp", control.Test());
        Assert.Equal(Color.Red.ToArgb(), Shown(control).ToArgb());
    }

    [Theory]
    [InlineData(false)] // no card on the reader: Authenticate fails
    [InlineData(true)]  // a card of fewer than ten lines: ReadBaseInfos fails
    public void KeepsTheLastCardWhenNoneIsRead(bool shortCard)
    {
        PutCard(Card, Color.Red);
        var control = new ReadCard();
        control.OnTimer();
        string before = control.Test();
        // The second card goes in a new folder with a blue photo, so showing it by mistake would
        // turn the pixel blue instead of red.
        PutCard("120101200001011111,王五,女,回,20000101,天津市,天津市公安局,20210101,20410101", Color.Blue);
        if (shortCard)
            File.WriteAllLines("card.txt", File.ReadAllLines("card.txt").Take(9));
        else
            File.Delete("card.txt");
        control.OnTimer();
        // Both the text and the photo must still come from the first, red card.
        Assert.Equal(before, control.Test());
        Assert.Equal(Color.Red.ToArgb(), Shown(control).ToArgb());
    }
}
