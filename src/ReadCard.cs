/*
 * A Windows Forms user control, exposed to COM under a fixed GUID, that reads an identity card
 * through the native Sdtapi.dll reader library and shows the card photo. OnTimer opens the reader
 * port, authenticates, fills fixed-capacity buffers with the card fields, beeps, stores the
 * trimmed values in fields, then loads photo.bmp into the picture box and closes the port. Test
 * joins the stored fields with commas, so it needs a completed OnTimer read first. The control
 * also answers COM option queries through the IObjectSafe methods.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;


namespace ReadCardControl
{
    [Guid("B9BB196C-5008-4156-840F-9FE37BA81502")]
    public class ReadCard : UserControl, IObjectSafe
    {
        //委托更新用户界面
        public delegate void SetImageCallback(string path, PictureBox pb);
        public delegate void SetTextCallback(string text, Label lb);
        /// <summary>
        /// Null until a read succeeds; then index 0 is the code, 1 to 8 follow the ReadBaseInfos
        /// order from name to expiry end, and 9 is the photo's full path.
        /// </summary>
        private string[] fields = null;

        /// <summary>
        /// Bit flags handed back by GetInterfaceSafeOptions; nothing else reads them.
        /// </summary>
        private const int INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001;
        private const int INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002;

        #region 外部调用dll库函数
        /// <summary>
        /// Every Sdtapi call in this control counts as successful only when it returns 1.
        /// </summary>
        [DllImport("Sdtapi.dll", EntryPoint = "InitComm")]
        private static extern Int32 InitComm(Int32 iPort);

        [DllImport("Sdtapi.dll", EntryPoint = "Authenticate")]
        private static extern Int32 Authenticate();

        /// <summary>
        /// The native side writes into caller-allocated buffers, so each StringBuilder capacity set
        /// in OnTimer bounds what can come back.
        /// </summary>
        [DllImport("Sdtapi.dll", EntryPoint = "ReadBaseInfos")]
        private static extern Int32 ReadBaseInfos(StringBuilder Name,
            StringBuilder Gender, StringBuilder Folk, StringBuilder BirthDay,
            StringBuilder Code, StringBuilder Address, StringBuilder Agency,
            StringBuilder ExpireStart, StringBuilder ExpireEnd);

        [DllImport("Sdtapi.dll", EntryPoint = "CloseComm")]
        private static extern Int32 CloseComm();

        [DllImport("Sdtapi.dll", EntryPoint = "ReadBaseMsg")]
        private static extern Int32 ReadBaseMsg(Byte[] pMsg, ref Int32 len);

        [DllImport("Sdtapi.dll", EntryPoint = "ReadBaseMsgW")]
        private static extern Int32 ReadBaseMsgW(Byte[] pMsg, ref Int32 len);

        /// <summary>
        /// Frequency in hertz, duration in milliseconds.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "Beep")]
        private static extern Int32 Beep(Int32 dwFreq, Int32 dwDuration);
        #endregion

        #region 构造退构
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public ReadCard()
        {
            // Creates pictureBox1, which SetImage later needs to exist.
            InitializeComponent();
        }
        #endregion 构造退构
        public void Demo()
        {
            //do nothing
        }
        #region 对外公开接口
        // 读取二代证信息
        public void OnTimer()
        {
            // The capacities here are the buffer sizes passed to ReadBaseInfos.
            StringBuilder Name = new StringBuilder(31);
            StringBuilder Gender = new StringBuilder(3);
            StringBuilder Folk = new StringBuilder(10);
            StringBuilder BirthDay = new StringBuilder(9);
            StringBuilder Code = new StringBuilder(19);
            StringBuilder Address = new StringBuilder(71);
            StringBuilder Agency = new StringBuilder(31);
            StringBuilder ExpireStart = new StringBuilder(9);
            StringBuilder ExpireEnd = new StringBuilder(9);

            Int32 intRet = InitComm(1001);
            // 1001:USB接口;"COM1"：串口1;"COM2"：串口2
            if (intRet != 1)
            {
                // On any early return fields keeps its value from the last successful read, or
                // stays null.
                return;
            }
            // 阅读器与二代证通讯认证
            intRet = Authenticate();
            if (intRet != 1)
            {
                // The port was opened, so it is closed before leaving; a failed InitComm returns
                // without closing.
                CloseComm();
                return;
            }
            // 读取二代证基本信息
            intRet = ReadBaseInfos(Name, Gender, Folk, BirthDay, Code, Address, Agency, ExpireStart, ExpireEnd);
            if (intRet != 1)
            {
                CloseComm();
                return;
            }
            // 读卡成功是响一声
            Beep(2047, 200);
            // A fresh array per read means Test never sees old and new values mixed.
            this.fields = new string[10];
            this.fields[0] = Code.ToString().Trim();
            this.fields[1] = Name.ToString().Trim();
            this.fields[2] = Gender.ToString().Trim();
            this.fields[3] = Folk.ToString().Trim();
            this.fields[4] = BirthDay.ToString().Trim();
            this.fields[5] = Address.ToString().Trim();
            this.fields[6] = Agency.ToString().Trim();
            this.fields[7] = ExpireStart.ToString().Trim();
            this.fields[8] = ExpireEnd.ToString().Trim();
            // Built from the current directory at read time, the same file SetImage loads by
            // relative name.
            this.fields[9] = Directory.GetCurrentDirectory() + "\\photo.bmp";
            // The finally closes the port even if loading the image throws; the exception still
            // reaches the caller.
            try
            {
                // 子线程上更改ui,修改照片框中图片
                this.SetImage("photo.bmp", this.pictureBox1);
            }
            finally
            {
                // 退出接口
                CloseComm();
            }
        }

        /// <summary>
        /// Each field is appended with a trailing comma and TrimEnd strips the trailing commas,
        /// e.g. ["a","b"] gives "a,b,", then "a,b".
        /// </summary>
        public string Test()
        {
            string text = "";
            foreach (string field in this.fields)
            {
                text = text + field + ",";
            }
            return text.TrimEnd(',');
        }
        #endregion


        #region 更新用户界面
        /// <summary>
        /// 设置Label控件的text值
        /// </summary>
        /// <param name="txt"></param>
        /// <param name="lb"></param>
        private void SetText(string txt, Label lb)
        {
            if (lb.InvokeRequired)
            {
                SetTextCallback this_method = new SetTextCallback(SetText);
                this.Invoke(this_method, new object[] { txt, lb });
                return;
            }
            lb.Text = txt;
        }
        /// <summary>
        /// 更新照片
        /// </summary>
        /// <param name="path"></param>
        /// <param name="pb"></param>
        private void SetImage(string path, PictureBox pb)
        {
            // Off the UI thread, the call wraps itself in a delegate and runs again synchronously
            // via Invoke, where InvokeRequired is false.
            if (pb.InvokeRequired)
            {
                SetImageCallback this_method = new SetImageCallback(SetImage);
                this.Invoke(this_method, new object[] { path, pb });
                return;
            }
            // An empty path disposes the picture box itself rather than clearing its image.
            if (path == "")
            {
                pb.Dispose();
            }
            else
            {
                // Loads synchronously, so OnTimer only closes the port after the image is read.
                pb.Load(path);
            }
        }
        #endregion 更新用户界面
        #region Windows Form Designer generated code

        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>

        protected override void Dispose(bool disposing)
        {
            // components is only disposed when called from Dispose() rather than a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>

        private void InitializeComponent()
        {
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(3, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(100, 130);
            this.pictureBox1.TabIndex = 12;
            this.pictureBox1.TabStop = false;
            // 
            // ReadCard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pictureBox1);
            this.Name = "ReadCard";
            this.Size = new System.Drawing.Size(107, 135);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.PictureBox pictureBox1;
        #endregion Windows Form Designer generated code

        #region ObjectSafeImpl
        /// <summary>
        /// Ignores riid and reports 1 as the supported flags and 2 as the enabled flags for every
        /// interface.
        /// </summary>
        public void GetInterfaceSafeOptions(ref Guid riid, ref int pdwSupportedOptions, ref int pdwEnabledOptions)
        {
            pdwSupportedOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER;
            pdwEnabledOptions = INTERFACESAFE_FOR_UNTRUSTED_DATA;
        }
        /// <summary>
        /// Stores nothing, so later GetInterfaceSafeOptions calls return the same constants.
        /// </summary>
        public void SetInterfaceSafeOptions(ref Guid riid, int dwOptionSetMask, int dwEnabledOptions)
        {
        }
        #endregion
    }
}
