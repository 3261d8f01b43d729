/*
 * Runs the main window of a colouring program. Thumbnails from a pictures folder load into a large
 * image, a colour button sets the fill colour, and a click on the image flood-fills there through
 * PaintEngine. The blocked flag turns input away while a picture loads or a fill runs. PaintEngine
 * keeps a single undo bitmap: loading a picture clears it, and an undo uses it up by disabling the
 * undo button. Print borrows the about window's caption label for the printed page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.IO;
using System.Media;
using System.Windows.Media.Effects;
using Microsoft.Win32;

namespace Risovalka.NET
{
    public partial class Window1 : Window
    {
        /// <summary>
        /// Sounds come from embedded resources: bul plays on a colour choice, stuk after a fill,
        /// and select on a picture load or an undo.
        /// </summary>
        SoundPlayer bul;
        SoundPlayer stuk;
        SoundPlayer select;
        /// <summary>
        /// Set while a picture is loading or a fill runs; the handlers that check it ignore input
        /// meanwhile.
        /// </summary>
        bool blocked = false;
        
        /// <summary>
        /// Takes an extension with its dot, as FileInfo.Extension gives it, and upper-cases it to
        /// match: ".png" becomes ".PNG" and matches, but "png" without the dot does not.
        /// </summary>
        bool IsPic(string p)
        {
            bool result=false;
            string[] ext={".JPG",".JPEG",".PIC",".GIF",".BMP",".PNG"};
            p=p.ToUpper();
            foreach(string e in ext)
            {
                if(p.Equals(e))
                    result=true;
            }
            return result;
        }

        public Window1()
        {
            InitializeComponent();
            Icon = BitmapFrame.Create(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Risovalka.paint.ico"));
            DirectoryInfo dir = new DirectoryInfo(@"./pictures");
            foreach (FileInfo file in dir.GetFiles())
                if (IsPic(file.Extension))
                {
                    Image item = new Image();
                    item.Source = new BitmapImage(new Uri(file.FullName));
                    item.Width = 125;
                    // A thumbnail loads into the main image when the left button is released over
                    // it.
                    item.MouseLeftButtonUp += new MouseButtonEventHandler(OnClick);
                    item.HorizontalAlignment = HorizontalAlignment.Center;
                    item.Margin = new Thickness(1);
                    item.Opacity = 0.98;
                    item.MouseWheel += new MouseWheelEventHandler(MyList_MouseWheel);
                    MyList.Items.Add(item);
                }
            bul=new SoundPlayer(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Risovalka.sound.bul.wav"));
            stuk=new SoundPlayer(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Risovalka.sound.stuk.wav"));
            select=new SoundPlayer(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Risovalka.sound.change.wav"));
        }

        private void OnClick(object sender,RoutedEventArgs e)
        {
            if (blocked)
                return;
            blocked=true;
            try
            {
                // The thumbnail's bitmap is shared by reference. PaintEngine later replaces
                // MyPicture.Source with a new bitmap, so the thumbnail keeps its original look.
                MyPicture.Source = ((Image)sender).Source;
                MyPicture.IsEnabled = true;
                select.Play();
                btSave.IsEnabled=true;
                btPrint.IsEnabled = true;
                btUndo.IsEnabled=false;
                // The undo bitmap belongs to the previous picture, so every load drops it.
                PaintEngine.can_undo = false;
            }
            catch
            {
                MyPicture.Source = null;
                MyPicture.IsEnabled = false;
                btSave.IsEnabled = false;
                btPrint.IsEnabled = false;
                btUndo.IsEnabled=false;
                PaintEngine.can_undo = false;
            }
            GC.Collect();
            blocked=false;
        }

        private void ColorClick(object sender, RoutedEventArgs e)
        {
            if (blocked)
                return;
            // The button's background must be a SolidColorBrush. Its colour becomes the fill
            // colour, and the swatch shows the same brush.
            SolidColorBrush cb=(SolidColorBrush)((Control)sender).Background;
            FillColor.Fill = cb;
            bul.Play();
            PaintEngine.setColor(cb.Color);
        }

        private void MyPicture_Click(object sender, MouseButtonEventArgs e)
        {
            if (blocked)
                return;
            Point mp = e.GetPosition(MyPicture);
            this.Cursor = Cursors.Wait;
            blocked = true;
            BitmapSource bms = (BitmapSource)MyPicture.Source;
            // Converts from displayed size to bitmap pixels: for an 800-pixel-wide bitmap shown
            // 400 wide, a click at 100 gives x = 200.
            int x = (int)(mp.X * bms.PixelWidth / MyPicture.ActualWidth);
            int y = (int)(mp.Y * bms.PixelHeight / MyPicture.ActualHeight);
            // BeginPaint joins its worker thread, so it returns only after the fill ends. If the
            // fill fails, it restores the old bitmap and leaves can_undo as it was.
            PaintEngine.BeginPaint(MyPicture, x, y);
            stuk.Play();
            blocked = false;
            // The button follows can_undo, so a failed first fill on a picture leaves the button
            // off.
            btUndo.IsEnabled = PaintEngine.can_undo;
            this.Cursor = Cursors.Arrow;
        }

        AboutForm about_win;
        /// <summary>
        /// One about window is created and reused until it is closed. It is sized and placed to
        /// cover this window exactly, and this window is disabled until the about window
        /// re-enables it.
        /// </summary>
        void ShowAboutForm()
        {
            if (about_win == null)
            {
                about_win = new AboutForm();
                about_win.Owner = this;
                about_win.Icon = Icon;
                // Clearing the field on close makes the next call build a new window, because a
                // closed Window cannot be shown again.
                about_win.Closed += (s, e) => about_win = null;
            }
            about_win.WindowState = WindowState;
            about_win.Left = Left;
            about_win.Top = Top;
            about_win.Width = ActualWidth;
            about_win.Height = ActualHeight;
            IsEnabled = false;
            about_win.Show();
        }

        void Print()
        {
            PrintDialog pd = new PrintDialog();
            // ShowDialog returns bool?, which is cast here. The dialog opens even with no picture,
            // because Ctrl+P reaches this method without the button; btPrint.IsEnabled then stops
            // the printing.
            if ((bool)pd.ShowDialog() && btPrint.IsEnabled)
            {
                Image prn_bmp = new Image();
                
                prn_bmp.Source = MyPicture.Source;
                // The image area is the printable area minus room for the caption, the footer and
                // the margins. Uniform keeps the picture's proportions inside that area.
                prn_bmp.Width=pd.PrintableAreaWidth-80;
                prn_bmp.Height=pd.PrintableAreaHeight-160;
                prn_bmp.Stretch=Stretch.Uniform;
                prn_bmp.Margin = new Thickness(15);
                // An about window is built here but not shown, only so its caption label can be
                // copied. It stays in about_win for ShowAboutForm to reuse.
                if (about_win == null)
                {
                    about_win = new AboutForm();
                    about_win.Owner = this;
                    about_win.Icon = Icon;
                    about_win.Closed += (s, e) => about_win = null;
                }

                Label caption = new Label();
                caption.Content = about_win.RisovalkaCaption.Content;
                caption.Style = about_win.RisovalkaCaption.Style;
                caption.Foreground = about_win.RisovalkaCaption.Foreground;
                caption.FontStyle = about_win.RisovalkaCaption.FontStyle;
                caption.FontFamily = about_win.RisovalkaCaption.FontFamily;
                caption.FontSize = 28;
                caption.HorizontalAlignment=HorizontalAlignment.Left;
                caption.Margin = new Thickness(1);
                DockPanel.SetDock(caption,Dock.Top);
                
                Label footer=new Label();
                footer.Content = "(c) Example-software 2009  --  http://www.example-software.example/";
                footer.FontSize=12;
                footer.FontFamily=new FontFamily("Times New Roman");
                footer.HorizontalAlignment=HorizontalAlignment.Right;
                DockPanel.SetDock(footer,Dock.Right);

                DockPanel footer_panel = new DockPanel();
                footer_panel.Children.Add(footer);
                DockPanel.SetDock(footer_panel, Dock.Bottom);

                DockPanel DockLayout=new DockPanel();
                DockLayout.Children.Add(caption);
                DockLayout.Children.Add(footer_panel);
                // Because it is added last, the image fills whatever space the docked caption and
                // footer leave, since DockPanel stretches its last child by default.
                DockLayout.Children.Add(prn_bmp);
                DockLayout.Margin=new Thickness(25);

                // Measure and Arrange give the panel, which sits in no window, its size and layout
                // before PrintVisual renders it.
                DockLayout.Measure(new Size(pd.PrintableAreaWidth, pd.PrintableAreaHeight));
                DockLayout.Arrange(new Rect(new Point(0, 0), DockLayout.DesiredSize));
                pd.PrintVisual(DockLayout, "My Picture :)");
                GC.Collect();
            }
        }

        private void Window_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ShowAboutForm();
        }

        private void OnKeyClick(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
                ShowAboutForm();
            // Modifiers must equal Control alone, so Ctrl+Shift+Z and Ctrl+Alt+P do nothing.
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.Z)
                Undo();
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.P)
                Print();
        }

        private void btUndo_Click(object sender, RoutedEventArgs e)
        {
            Undo();
        }

        void Undo()
        {
            // Undo goes back one step only. The disabled button blocks a second undo even though
            // can_undo stays true, until the next successful fill turns the button back on.
            if (PaintEngine.can_undo && btUndo.IsEnabled)
            {
                MyPicture.Source = PaintEngine.undo_bmp;
                select.Play();
            }
            btUndo.IsEnabled = false;
        }

        private void btSave_Click(object sender, RoutedEventArgs e)
        {
            if (!btSave.IsEnabled)
                return;
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = "my_picture";
            sfd.DefaultExt = ".png";
            sfd.Filter="PNG Images (*.PNG)|*.png;*.png|Image Files|*.jpg; *.JPEG; *.pic; *.gif; *.bmp; *.png|All files (*.*)|*.*";
            if ((bool)sfd.ShowDialog())
                try
                {
                    // The file is always PNG-encoded, whatever extension is typed or filter
                    // chosen. Any failure to encode or write ends in the message below.
                    PngBitmapEncoder enc = new PngBitmapEncoder();
                    enc.Frames.Add(BitmapFrame.Create((BitmapSource)MyPicture.Source));
                    using (Stream stream = File.Create(sfd.FileName))
                        enc.Save(stream);
                }
                catch
                {
                    MessageBox.Show("Unable to save file " + sfd.FileName);
                }
        }

        private void btPrint_Click(object sender, RoutedEventArgs e)
        {
            Print();
        }

        private void btInfo_Click(object sender, RoutedEventArgs e)
        {
            ShowAboutForm();
        }

        private void MyList_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Raising the wheel event again on the scroll viewer lets it scroll the list when the
            // wheel turns over a thumbnail.
            MyScroll.RaiseEvent(e);
        }
    }
}
