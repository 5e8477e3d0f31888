/*
 * Builds a fixed-size dialog in code around mForm, with OK, Cancel and Help buttons, an
 * information box and two 63-pixel picture boxes, and animates the pictures from a 100 ms timer.
 * Each visible tick draws a 10 by 10 grid of randomly shaded cells and extends a blue random walk
 * on a separate path bitmap by one cell. It then tints the result with a faint rainbow overlay and
 * copies it upside down, fading, into the second box. OK sets okClicked and closes, while Cancel
 * only closes, so okClicked tells the two apart after the form is gone.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace APF
{
	
	public partial class SetupForm
	{
		
		private Button okButton;
		
		/// <summary>
		/// Last bitmap built by Grid(); ticks that continue a walk redraw it instead of building a
		/// new one.
		/// </summary>
		private Bitmap grid;
		
		private Bitmap finalBmp;
		
		private Graphics finalBmpG;
		
		private PictureBox pictureBox1;
		
		private PictureBox reflectionPictureBox;
		
		/// <summary>
		/// Top-left pixel of the walk's current cell. Cells start at 2 and step by 6, so each
		/// coordinate is one of 2, 8, …, 56.
		/// </summary>
		private Point startAt;
		
		/// <summary>
		/// When true, the next tick builds a new grid, clears the path and picks a random start
		/// cell.
		/// </summary>
		private bool startANew;
		
		private Bitmap reflectionBmp;
		
		private Timer ttimer;
		
		public Form mForm;
		
		public bool okClicked;
		
		private Bitmap pathBmp;
		
		private Graphics pathBmpG;
		
		/// <summary>
		/// Built once by ColourOverlay and reused on every tick.
		/// </summary>
		private Bitmap colourOverlayBMP;
		
		public SetupForm()
		{
			this.okClicked = false;
			this.startANew = true;
			this.okButton = new Button();
			GroupBox groupBox = new GroupBox();
			Button cancelButton = new Button();
			Button helpButton = new Button();
			Label creditLabel = new Label();
			Label infoLabel = new Label();
			this.okButton.Location = new Point(12, 161);
			this.okButton.Name = "okButton";
			this.okButton.Size = new Size(109, 23);
			this.okButton.TabIndex = 0;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new EventHandler(this.ok_Clicked);
			cancelButton.Location = new System.Drawing.Point(128, 161);
			cancelButton.Name = "cancelButton";
			cancelButton.Size = new System.Drawing.Size(109, 23);
			cancelButton.Text = "Cancel";
			cancelButton.UseVisualStyleBackColor = true;
			cancelButton.Click += new EventHandler(this.cancel_Clicked);
			helpButton.Location = new System.Drawing.Point(244, 161);
			helpButton.Name = "helpButton";
			helpButton.Size = new System.Drawing.Size(109, 23);
			helpButton.Text = "Help";
			helpButton.UseVisualStyleBackColor = true;
			helpButton.Click += new EventHandler(this.help_Clicked);
			this.mForm = new Form();
			this.mForm.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			this.mForm.AutoScaleMode = AutoScaleMode.Font;
			this.mForm.ClientSize = new Size(365, 196);
			this.mForm.Controls.Add(this.okButton);
			this.mForm.Controls.Add(cancelButton);
			this.mForm.Controls.Add(helpButton);
			this.mForm.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.mForm.ControlBox = false;
			this.mForm.Name = "Form1";
			this.mForm.Text = "Advanced Path Finding object";
			this.mForm.StartPosition = FormStartPosition.CenterScreen;
			this.mForm.ShowInTaskbar = false;
			this.mForm.Load += new EventHandler(this.form_Loaded);
			this.pictureBox1 = new PictureBox();
			this.pictureBox1.Location = new System.Drawing.Point(12, 22);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(63, 63);
			this.reflectionPictureBox = new PictureBox();
			this.reflectionPictureBox.Location = new System.Drawing.Point(12, 85);
			this.reflectionPictureBox.Name = "pictureBox2";
			this.reflectionPictureBox.Size = new System.Drawing.Size(63, 63);
			this.mForm.Controls.Add(this.pictureBox1);
			this.mForm.Controls.Add(this.reflectionPictureBox);
			this.finalBmp = new Bitmap(63, 63);
			this.reflectionBmp = new Bitmap(63, 63);
			groupBox.Size = new System.Drawing.Size(268, 140);
			groupBox.Location = new System.Drawing.Point(84, 12);
			groupBox.Text = "Information";
			groupBox.Name = "groupBox1";
			this.mForm.Controls.Add(groupBox);
			infoLabel.Location = new System.Drawing.Point(6, 16);
			infoLabel.Name = "infoLabel";
			infoLabel.Size = new System.Drawing.Size(250, 47);
			infoLabel.Text = "The Advanced Path Finding object uses the A* path finding algorithm to find paths on a Map as a Unit using a Profile.";
			groupBox.Controls.Add(infoLabel);
			creditLabel.Location = new System.Drawing.Point(6, 73);
			creditLabel.Name = "creditLabel";
			creditLabel.Size = new System.Drawing.Size(257, 63);
			creditLabel.Text = string.Concat(new string[]
			{
				"Requires .NET 2.0 Framework",
				Environment.NewLine,
				"Programmed by Jane Doe (jane.doe@mail.example)",
				Environment.NewLine,
				"Concept && Support: John Smith",
				Environment.NewLine,
				"Copyright © 2007 Jane Doe"
			});
			groupBox.Controls.Add(creditLabel);
			// The timer starts at once, but timer_Tick does nothing until mForm is visible.
			this.ttimer = new Timer();
			this.ttimer.Tick += new EventHandler(this.timer_Tick);
			this.ttimer.Interval = 100;
			this.ttimer.Start();
		}
		
		/// <summary>
		/// The 63 pixels hold a 1-pixel gradient border on each side and a dark gray frame at 1 and
		/// 61. Inside are ten 5-pixel cells starting at 2, 8, …, 56, with grid lines at 7, 13, …,
		/// 55 between them. Each cell gets black with a random alpha from 0 to 254 over white.
		/// </summary>
		private Bitmap Grid()
		{
			// The previous grid is disposed of first; finalBmp was already drawn from it.
			this.grid?.Dispose();
			this.grid = new Bitmap(63, 63);
			Graphics graphics = Graphics.FromImage(this.grid);
			graphics.Clear(Color.White);
			Rectangle rect = new Rectangle(0, 0, 63, 63);
			LinearGradientBrush linearGradientBrush = new LinearGradientBrush(rect, Color.Gray, Color.LightGray, 0f);
			graphics.FillRectangle(linearGradientBrush, 0, 0, 63, 1);
			LinearGradientBrush linearGradientBrush2 = new LinearGradientBrush(rect, Color.Gray, Color.LightGray, 90f);
			graphics.FillRectangle(linearGradientBrush2, 0, 0, 1, 63);
			LinearGradientBrush linearGradientBrush3 = new LinearGradientBrush(rect, Color.LightGray, Color.Gray, 90f);
			graphics.FillRectangle(linearGradientBrush3, 62, 0, 1, 63);
			LinearGradientBrush linearGradientBrush4 = new LinearGradientBrush(rect, Color.Gray, Color.LightGray, 0f);
			graphics.FillRectangle(linearGradientBrush4, 0, 62, 63, 1);
			graphics.DrawRectangle(Pens.DarkGray, 1, 1, 60, 60);
			int num = 7;
			do
			{
				graphics.DrawLine(Pens.Gray, 2, num, 60, num);
				graphics.DrawLine(Pens.Gray, num, 2, num, 60);
				num += 6;
			}
			while (num <= 60);
			Random random = new Random();
			int num2 = 2;
			do
			{
				int num3 = 2;
				do
				{
					SolidBrush brush = new SolidBrush(Color.FromArgb(random.Next(255), Color.Black));
					graphics.FillRectangle(brush, num2, num3, 5, 5);
					brush.Dispose();
					num3 += 6;
				}
				while (num3 <= 60);
				num2 += 6;
			}
			while (num2 <= 60);
			linearGradientBrush.Dispose();
			linearGradientBrush2.Dispose();
			linearGradientBrush3.Dispose();
			linearGradientBrush4.Dispose();
			graphics.Dispose();
			return this.grid;
		}
		
		private void form_Loaded(object sender, EventArgs e)
		{
			// Reset on every load, so an OK from an earlier showing does not carry over.
			this.okClicked = false;
			this.ttimer.Start();
		}
		
		private void ok_Clicked(object sender, EventArgs e)
		{
			this.okClicked = true;
			this.ttimer.Stop();
			this.mForm.Close();
		}
		
		private void help_Clicked(object sender, EventArgs e)
		{
			MessageBox.Show(this.mForm, "Put the object into a frame, then use its actions to build a world of Maps, Profiles and Units, and its conditions to test a Unit's path.", this.mForm.Text);
		}

		private void cancel_Clicked(object sender, EventArgs e)
		{
			this.ttimer.Stop();
			this.mForm.Close();
		}
		
		private void timer_Tick(object sender, EventArgs e)
		{
			if (this.mForm.Visible == true)
			{
				// finalBmp is repainted from scratch each tick: grid, then path, then overlay.
				this.finalBmpG = Graphics.FromImage(this.finalBmp);
				Random random = new Random();
				if (this.startANew == true)
				{
					this.finalBmpG.DrawImage(this.Grid(), 0, 0, 63, 63);
					this.pathBmp?.Dispose();
					this.pathBmp = new Bitmap(63, 63);
					// random.Next(10) picks a cell from 0 to 9, and *6+2 gives its pixel; cell 4
					// gives 26.
					this.startAt.X = random.Next(10) * 6 + 2;
					this.startAt.Y = random.Next(10) * 6 + 2;
					this.startANew = false;
				}
				else
				{
					this.finalBmpG.DrawImage(this.grid, 0, 0, 63, 63);
				}
				this.pathBmpG = Graphics.FromImage(this.pathBmp);
				// Marks the current cell in pure blue, whose B value of 255 is what the visited
				// test below looks for.
				this.pathBmpG.FillRectangle(Brushes.Blue, this.startAt.X, this.startAt.Y, 5, 5);
				Point point = this.startAt;
				bool found = false;
				int num = 0;
				// Tries up to 8 random moves. Each axis moves by random.Next(3)*6-6, that is -6, 0
				// or +6, but at 2 only +6 and at 56 only -6; for example, X 26 with Next giving 2
				// becomes 32. A cell whose path pixel has B under 200 is unvisited and accepted;
				// otherwise startAt returns to point.
				do
				{
					num++;
					if (this.startAt.X != 56)
					{
						if (this.startAt.X != 2)
						{
							this.startAt.X = random.Next(3) * 6 + this.startAt.X - 6;
						}
						else
						{
							this.startAt.X += 6;
						}
					}
					else
					{
						this.startAt.X -= 6;
					}
					if (this.startAt.Y != 56)
					{
						if (this.startAt.Y != 2)
						{
							this.startAt.Y = random.Next(3) * 6 + this.startAt.Y - 6;
						}
						else
						{
							this.startAt.Y += 6;
						}
					}
					else
					{
						this.startAt.Y -= 6;
					}
					Color pixel = this.pathBmp.GetPixel(this.startAt.X, this.startAt.Y);
					if (pixel.B < 200)
					{
						found = true;
						break;
					}
					this.startAt = point;
				}
				while (num < 8);
				// Eight rejected tries make the next tick start a new walk.
				if (!found)
				{
					this.startANew = true;
				}
				this.finalBmpG.DrawImage(this.pathBmp, 0, 0, 63, 63);
				this.finalBmpG.DrawImage(this.ColourOverlay(), 0, 0, 63, 63);
				this.finalBmpG.Dispose();
				this.pathBmpG.Dispose();
				// Clears the four corner pixels to fully transparent.
				this.finalBmp.SetPixel(0, 0, Color.FromArgb(0, Color.White));
				this.finalBmp.SetPixel(62, 0, Color.FromArgb(0, Color.White));
				this.finalBmp.SetPixel(62, 62, Color.FromArgb(0, Color.White));
				this.finalBmp.SetPixel(0, 62, Color.FromArgb(0, Color.White));
				this.pictureBox1.Image = this.finalBmp;
				// Row num3 of the reflection takes row 62-num3 of finalBmp with alpha 155 -
				// num3/62*255, floored at 0. Row 0 gets 155, row 31 gets 155-128 = 27, and from
				// row 38 onward the alpha is 0.
				int num2 = 0;
				do
				{
					int num3 = 0;
					int num4 = 62;
					do
					{
						Color pixel2 = this.finalBmp.GetPixel(num2, num4);
						Color color = Color.FromArgb(Math.Max(0, 155 - Convert.ToInt32((double)num3 / 62.0 * 255.0)), pixel2);
						this.reflectionBmp.SetPixel(num2, num3, color);
						num3++;
						num4--;
					}
					while (num4 >= 0);
					num2++;
				}
				while (num2 <= 62);
				this.reflectionPictureBox.Image = this.reflectionBmp;
			}
		}
		
		/// <summary>
		/// Built on the first call only. A 220° gradient runs through seven colors at the listed
		/// positions, then it is redrawn through a color matrix whose 0.2 alpha entry cuts every
		/// pixel's alpha to a fifth, from 255 to 51.
		/// </summary>
		private Bitmap ColourOverlay()
		{
			if (this.colourOverlayBMP == null)
			{
				Bitmap bitmap = new Bitmap(63, 63);
				this.colourOverlayBMP = new Bitmap(63, 63);
				Graphics graphics = Graphics.FromImage(bitmap);
				System.Drawing.Drawing2D.ColorBlend colorBlend = new System.Drawing.Drawing2D.ColorBlend();
				Color[] array = new Color[7];
				array[0] = Color.Pink;
				array[1] = Color.Red;
				array[2] = Color.Yellow;
				array[3] = Color.Green;
				array[4] = Color.Aqua;
				array[5] = Color.Blue;
				array[6] = Color.Purple;
				colorBlend.Colors = array;
				colorBlend.Positions = new float[]
				{
					0f,
					0.18f,
					0.35f,
					0.47f,
					0.72f,
					0.86f,
					1f
				};
				System.Drawing.Rectangle rectangle = new System.Drawing.Rectangle(0, 0, 63, 63);
				System.Drawing.Drawing2D.LinearGradientBrush linearGradientBrush = new System.Drawing.Drawing2D.LinearGradientBrush(rectangle, Color.Black, Color.White, 220f);
				linearGradientBrush.InterpolationColors = colorBlend;
				graphics.FillRectangle(linearGradientBrush, rectangle);
				float[][] array2 = new float[5][];
				array2[0] = new float[]
				{
					1f,
					0f,
					0f,
					0f,
					0f
				};
				array2[1] = new float[]
				{
					0f,
					1f,
					0f,
					0f,
					0f
				};
				array2[2] = new float[]
				{
					0f,
					0f,
					1f,
					0f,
					0f
				};
				array2[3] = new float[]
				{
					0f,
					0f,
					0f,
					0.2f,
					0f
				};
				array2[4] = new float[]
				{
					0f,
					0f,
					0f,
					0f,
					1f
				};
				ColorMatrix colorMatrix = new ColorMatrix(array2);
				ImageAttributes imageAttributes = new ImageAttributes();
				imageAttributes.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
				Graphics.FromImage(this.colourOverlayBMP).DrawImage(bitmap, rectangle, 0, 0, 63, 63, GraphicsUnit.Pixel, imageAttributes);
			}
			return this.colourOverlayBMP;
		}
	}
}
