// Stands in for the web page in Internet Explorer that hosts the ReadCard control: it asks the control, as the
// browser does, whether it is safe to script, then calls it every second as the page's script timer does.
using System;
using System.Windows.Forms;
using ReadCardControl;

static class ReadCardHost
{
    [STAThread]
    static void Main()
    {
        var card = new ReadCard();
        var text = new Label { Left = card.Width + 8, Width = 400, Height = card.Height };
        var form = new Form { Text = "ReadCard", ClientSize = new System.Drawing.Size(card.Width + 416, card.Height) };
        form.Controls.Add(card);
        form.Controls.Add(text);

        IObjectSafe safe = card;
        Guid iid = typeof(IObjectSafe).GUID;
        int supported = 0, enabled = 0;
        safe.GetInterfaceSafeOptions(ref iid, ref supported, ref enabled);
        Console.WriteLine("IObjectSafety: supported " + supported + ", enabled " + enabled);

        string last = null;
        var timer = new Timer { Interval = 1000 };
        timer.Tick += delegate
        {
            card.OnTimer();
            string now;
            try
            {
                now = card.Test();
            }
            catch (NullReferenceException) // Test() before any card is read, as the page's script catches it
            {
                now = "No card has been read";
            }
            if (now != last)
            {
                last = now;
                text.Text = now;
                Console.WriteLine(now);
            }
        };
        timer.Start();
        Application.Run(form);
    }
}
