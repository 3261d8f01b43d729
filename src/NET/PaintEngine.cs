using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using System.Windows.Media.Imaging;

namespace Risovalka.NET
    {
        /// <summary>
        /// Flood fill on the shown bitmap. All state is static, so only one fill can run at a time.
        /// </summary>
        class PaintEngine
        {
            static Color currentColor=Colors.White;
            static Color baseColor;
            static bool[,] filled;
            static bool[,] walls;
            static int w;
            static int h;
            public static bool can_undo = false;
            public static WriteableBitmap undo_bmp;
            static Exception exception = null;
            /// <summary>
            /// Reads pixel (x, y) with 1-based coordinates from a row-major ARGB buffer. Its index
            /// is (y-1)*w + x-1, so (1,1) is element 0 and (3,2) with w=10 is element 12. A y of 0
            /// is treated as 1.
            /// </summary>
            static Color GetPixel(uint[] a, int x, int y, int w)
            {
                Color c =new Color();
                if (y == 0) y = 1;
                int n=(y - 1) * w + x - 1;
                c.R = (byte)((a[n] >> 16) & 0xffu);
                c.G = (byte)((a[n] >> 8) & 0xffu);
                c.B = (byte)(a[n] & 0xffu);
                c.A = (byte)((a[n] >> 24) & 0xffu);
                return c;
            }
            
            static int visits = 0;

            /// <summary>
            /// Packs a colour as A&lt;&lt;24 | R&lt;&lt;16 | G&lt;&lt;8 | B. Opaque
            /// red gives 0xFFFF0000.
            /// </summary>
            static uint Color2Int(Color c)
            {
                uint A,R,G,B;
                A = ((uint)c.A) << 24;
                R = ((uint)c.R) << 16;
                G = ((uint)c.G) << 8;
                B=c.B;
                return A + R + G + B;
            }

            /// <summary>
            /// Carries the start point into the worker thread in one boxed object. Values are cut
            /// to 16 bits.
            /// </summary>
            struct shortpoint
            {
                public short x,y;
                public shortpoint(int x,int y)
                {
                    this.x=(short)x;
                    this.y=(short)y;
                }
            }


            public static void setColor(Color c)
            {
                currentColor = c;
            }

            /// <summary>
            /// Runs on the worker thread. Any exception is stored in a field so BeginPaint can
            /// rethrow it after Join.
            /// </summary>
            private static void RePaint(object obj)
            {
                exception = null;
                try
                {
                    shortpoint sp = (shortpoint)obj;
                    paint(sp.x, sp.y);
                }
                catch (Exception e)
                {
                    exception = e;
                }
            }

            /// <summary>
            /// Marks every connected pixel in filled, moving through the four neighbours. Pixels
            /// already marked or flagged in walls stop it. Left and up moves need x or y above 1.
            /// Pixels still to visit wait on a stack of their own, so a large region cannot
            /// overflow the thread's stack.
            /// </summary>
            private static void paint(short x, short y)
            {
                Stack<shortpoint> todo = new Stack<shortpoint>();
                todo.Push(new shortpoint(x, y));
                while (todo.Count > 0)
                {
                    shortpoint p = todo.Pop();
                    x = p.x;
                    y = p.y;
                    visits++;
                    if (filled[x, y] || walls[x, y])
                        continue;
                    filled[x, y] = true;
                    if (x > 1)
                        todo.Push(new shortpoint(x - 1, y));
                    if(y>1)
                        todo.Push(new shortpoint(x, y - 1));
                    if (x < w - 1)
                        todo.Push(new shortpoint(x + 1, y));
                    if(y<h-1)
                        todo.Push(new shortpoint(x, y + 1));
                }
            }

            public static void BeginPaint(Image img, int x, int y)
            {
                // Snapshot taken before any change, so the catch below can restore it. It becomes
                // the undo step only once the fill succeeds.
                WriteableBitmap snapshot = new WriteableBitmap((BitmapSource)img.Source);
                try
                {
                    FormatConvertedBitmap ps = new FormatConvertedBitmap();
                    ps.BeginInit();
                    ps.Source = (BitmapSource)img.Source;
                    // Converting to Bgr32 gives exactly one uint per pixel, which the buffer and
                    // indexing rely on.
                    ps.DestinationFormat = PixelFormats.Bgr32;
                    ps.EndInit();
                    WriteableBitmap wb = new WriteableBitmap(ps);
                    w = wb.PixelWidth;
                    h = wb.PixelHeight;
                    uint[] buffer = new uint[wb.PixelWidth * wb.PixelHeight];
                    // Stride rounded up to whole bytes. For example, 100 pixels at 32 bpp give 400
                    // bytes per row.
                    int row_bytes = (wb.PixelWidth * wb.Format.BitsPerPixel + 7) / 8;
                    wb.CopyPixels(buffer, row_bytes, 0);
                    baseColor = GetPixel(buffer, x, y, w);
                    walls = new bool[wb.PixelWidth, wb.PixelHeight];
                    filled = new bool[wb.PixelWidth, wb.PixelHeight];
                    int i,j;
                    for(i=1;i<h;i++)
                        for (j = 1; j < w; j++)
                        {
                            // Any pixel whose colour differs from the clicked pixel becomes a wall
                            // for the fill.
                            if (GetPixel(buffer, j, i, w) != baseColor)
                                walls[j, i] = true;
                        }
                    // The fill keeps its own stack of pixels, so the thread's default stack is
                    // enough. Join makes the call synchronous.
                    Thread th = new Thread(RePaint);
                    th.Start(new shortpoint(x, y));
                    th.Join();
                    if (exception != null)
                        throw exception;

                    for (i = 1; i < wb.PixelHeight; i++)
                        for (j = 1; j < wb.PixelWidth; j++)
                        {
                            if (filled[j, i])
                                buffer[j+(i-1)*wb.PixelWidth-1] = Color2Int(currentColor);
                        }
                    Int32Rect rect = new Int32Rect(0, 0, wb.PixelWidth, wb.PixelHeight);
                    wb.WritePixels(rect, buffer, row_bytes, 0);
                    // undo_bmp and can_undo are set only after the new bitmap is in place. Any
                    // failure above restores the snapshot instead and keeps the earlier undo step.
                    img.Source = wb;
                    undo_bmp = snapshot;
                    can_undo = true;
                }
                catch(Exception)
                {
                    img.Source = snapshot;
                }
            }
        }
    }
