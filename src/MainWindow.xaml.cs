/*
 * Fills a maximized window with falling columns of random capital letters on the canvas cvsDraw,
 * after first fading the window in. Three dispatcher timers run in sequence: the 20 ms fade timer
 * starts the 80 ms growth timer and the 250 ms expire-and-spawn timer, then stops itself. Each
 * column stores indices into cvsDraw.Children rather than references. Blocks are never removed
 * from the canvas; they go back to removed_chars for Drawtext to reuse, so stored indices stay
 * valid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Input;
using System.Collections.Generic;

namespace the_matrix
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// One falling column. drawingIndices holds the canvas child index of each of its letters
        /// from top to bottom, and the last entry is the newest letter.
        /// </summary>
        public class falling_text_t
        {
            public int text_length;
            public int max_length;
            public int max_time_alive;
            /// <summary>
            /// Counts 250 ms removal ticks only after done_updating is set. Fading out starts once
            /// it exceeds max_time_alive, so a limit of 150 means about 37.5 s.
            /// </summary>
            public int time_alive;
            public double x;
            public double y;
            /// <summary>
            /// Set once the column is full and a letter has dimmed to 0.25 or less. After that
            /// UpdateText leaves the column alone and removeCharacters ages it.
            /// </summary>
            public bool done_updating;
            public List<int> drawingIndices = new List<int>();
        }

        List<falling_text_t> raintexts;
        DispatcherTimer timer = new DispatcherTimer();
        DispatcherTimer timertextUpdate = new DispatcherTimer();
        DispatcherTimer timertextremove = new DispatcherTimer();
        Random rnd = new Random();
        /// <summary>
        /// Free canvas child indices from dropped columns. Drawtext reuses them front first before
        /// it creates any new TextBlock.
        /// </summary>
        List<int> removed_chars = new List<int>();
        public MainWindow()
        {
            InitializeComponent();
            WindowState = WindowState.Maximized;
            this.Width = SystemParameters.PrimaryScreenWidth;
            this.Height = SystemParameters.PrimaryScreenHeight;

            // The window starts invisible. timer_Tick raises opacity by 0.005 every 20 ms, so the
            // fade-in takes about 200 ticks, roughly 4 seconds.
            this.Opacity = 0;

            raintexts = new List<falling_text_t>();

            timer.Interval = new TimeSpan(0, 0, 0, 0, 20);
            timer.Tick += timer_Tick;
            timertextUpdate.Interval = new TimeSpan(0, 0, 0, 0, 80);
            timertextUpdate.Tick += timertextUpdate_Tick;
            // Only the fade timer runs at first. timer_Tick starts the other two once the window
            // is opaque.
            timer.Start();

            timertextremove.Interval = new TimeSpan(0, 0, 0, 0, 250);
            timertextremove.Tick += timertextremove_Tick;

        }

        void timer_Tick(object sender, EventArgs e)
        {
            if (this.Opacity < 1)
            {
                this.Opacity += 0.005;
            }
            else
            {
                timertextUpdate.Start();
                timertextremove.Start();
                timer.Stop();
            }

        }
        void timertextremove_Tick(object sender, EventArgs e)
        {

            removeCharacters();
            // Expiring first and then spawning adds exactly one new column per 250 ms tick,
            // however many columns were dropped.
            newtext();
        }
        void timertextUpdate_Tick(object sender, EventArgs e)
        {
            UpdateText();

        }
        int Drawtext(char character, Color clr, double x, double y)
        {
            // A recycled block keeps the font it was created with, so only text, colour, opacity
            // and position are reset. Opacity must go back to 1 because removeCharacters faded it
            // to 0 or below.
            if (removed_chars.Count > 0)
            {
                int char_index = removed_chars[0];
                removed_chars.RemoveAt(0);
                TextBlock block = (TextBlock)cvsDraw.Children[char_index];
                block.Text = "" + character;
                block.Opacity = 1;
                block.Foreground = new SolidColorBrush(clr);

                Canvas.SetLeft(block, x);
                Canvas.SetTop(block, y);

                return char_index;
            }
            TextBlock text = new TextBlock();
            text.Text = "" + character;
            text.Foreground = new SolidColorBrush(clr);
            text.FontSize = 27;
            text.FontFamily = new FontFamily("MATRIX");


            Canvas.SetLeft(text, x);
            Canvas.SetTop(text, y);
            cvsDraw.Children.Add(text);

            // The new block is appended last, so its index is the final child position.
            return (cvsDraw.Children.Count - 1);
        }

        void newtext()
        {
            falling_text_t newTxt = new falling_text_t();
            // x falls anywhere across the width, y can start up to 150 px above the top edge, and
            // max_length ranges from 3 to 25 letters.
            newTxt.x = rnd.Next(0, ((int)this.Width) + 1);
            newTxt.y = rnd.Next(-150, ((int)this.Height) + 1);
            newTxt.max_length = rnd.Next(3, 26);
            newTxt.max_time_alive = 150;
            newTxt.done_updating = false;
            newTxt.text_length = 0;
            raintexts.Add(newTxt);
        }

        void removeCharacters()
        {
            // Walks backward so that RemoveAt(i) does not skip the next column.
            for (int i = raintexts.Count - 1; i >= 0; i--)
            {
                if (raintexts[i].done_updating)
                {
                    raintexts[i].time_alive++;
                    if (raintexts[i].time_alive > raintexts[i].max_time_alive)
                    {
                        // The column is dropped only once all of its blocks have faded to 0;
                        // then every block it held is returned to removed_chars.
                        bool visible = false;
                        for (int j = 0; j < raintexts[i].drawingIndices.Count; j++)
                        {

                            // Fading continues at 0.02 per 250 ms tick. The column stays until
                            // even its most opaque letter reaches 0.
                            cvsDraw.Children[raintexts[i].drawingIndices[j]].Opacity -= 0.02;
                            if (cvsDraw.Children[raintexts[i].drawingIndices[j]].Opacity > 0)
                                visible = true;
                        }
                        if (!visible)
                        {
                            removed_chars.AddRange(raintexts[i].drawingIndices);
                            raintexts.RemoveAt(i);
                        }
                    }
                }
            }
        }

        void UpdateText()
        {
            for (int i = raintexts.Count - 1; i >= 0; i--)
            {
                if (raintexts[i].text_length < raintexts[i].max_length) //increase text length with random char
                {
                    // Codes 65 to 90 give a capital letter from A to Z.
                    char chr = (char)(rnd.Next(65, 91));

                    // Only values 21 to 50 out of 0 to 50 pass, so about 30 ticks in 51 add a
                    // letter. The other ticks rewrite the newest letter instead.
                    if (rnd.Next(0, 51) > 20) //increase length
                    {
                        // The length is incremented before drawing, so the first letter sits 32 px
                        // below y and each later one another 32 px lower.
                        raintexts[i].text_length++;
                        if (raintexts[i].drawingIndices.Count > 0)
                        {
                            // The previous head turns lime at 0.7 opacity, which leaves the new
                            // letter as the only white head.
                            int txtInd = raintexts[i].drawingIndices[raintexts[i].drawingIndices.Count - 1];
                            TextBlock text = (TextBlock)cvsDraw.Children[txtInd];
                            text.Foreground = new SolidColorBrush(Colors.Lime);
                            text.Opacity = 0.7;
                        }
                        raintexts[i].drawingIndices.Add(Drawtext(chr, Colors.White, raintexts[i].x, raintexts[i].y + (32 * raintexts[i].text_length)));


                    }
                    else //change previously drawn character
                    {
                        if (raintexts[i].drawingIndices.Count > 0)
                        {
                            int txtInd = raintexts[i].drawingIndices[raintexts[i].drawingIndices.Count - 1];
                            TextBlock text = (TextBlock)cvsDraw.Children[txtInd];
                            text.Text = "" + chr;
                        }
                    }
                }
                else
                {
                    // On a full column, each tick dims the letters still above 0.25 by 0.02, and
                    // the column is marked done once any letter is at or below 0.25. Older letters
                    // start at 0.7, so this takes about 23 ticks, near 1.8 s.
                    if (!raintexts[i].done_updating)
                    {
                        //Set latest white character to lime
                        if (raintexts[i].drawingIndices.Count > 0)
                        {
                            int txtInd = raintexts[i].drawingIndices[raintexts[i].drawingIndices.Count - 1];
                            TextBlock text = (TextBlock)cvsDraw.Children[txtInd];
                            text.Foreground = new SolidColorBrush(Colors.Lime);
                        }
                        //Update opacity of all characters
                        for (int j = raintexts[i].drawingIndices.Count - 1; j >= 0; j--)
                        {
                            if (cvsDraw.Children[raintexts[i].drawingIndices[j]].Opacity > 0.25)
                            {
                                cvsDraw.Children[raintexts[i].drawingIndices[j]].Opacity -= 0.02;
                            }
                            else
                                raintexts[i].done_updating = true;
                        }

                    }

                }
            }
        }

        /// <summary>
        /// Mouse-button handler that closes the window and ends the animation.
        /// </summary>
        private void programm_end(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
