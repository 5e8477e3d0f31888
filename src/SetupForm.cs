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
		
		private Bitmap grid;
		
		private Bitmap finalBmp;
		
		private Graphics finalBmpG;
		
		private PictureBox pictureBox1;
		
		private PictureBox reflectionPictureBox;
		
		private Point startAt;
		
		private bool startANew;
		
		private Bitmap reflectionBmp;
		
		private Timer ttimer;
		
		public Form mForm;
		
		public bool okClicked;
		
		private Bitmap pathBmp;
		
		private Graphics pathBmpG;
		
		private Bitmap colourOverlayBMP;
		
		public SetupForm()
		{
			this.okClicked = false;
			this.startANew = true;
			this.okButton = new Button();
			GroupBox groupBox = new GroupBox();
			Button button = new Button();
			Button button2 = new Button();
			Label label = new Label();
			Label label2 = new Label();
			System.Drawing.Size size;
			System.Drawing.Point point;
			System.Drawing.Size size2;
			System.Drawing.Point location;
			System.Drawing.Size size3;
			System.Drawing.Point location2;
			System.Drawing.Size size4;
			System.Drawing.Size size5;
			Point location9 = new Point(12, 161);
			this.okButton.Location = location9;
			this.okButton.Name = "okButton";
			Size size12 = new Size(109, 23);
			this.okButton.Size = size12;
			this.okButton.TabIndex = 0;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new EventHandler(this.ok_Clicked);
			button.Location = new System.Drawing.Point(128, 161);
			button.Name = "cancelButton";
			button.Size = new System.Drawing.Size(109, 23);
			button.Text = "Cancel";
			button.UseVisualStyleBackColor = true;
			button.Click += new EventHandler(this.cancel_Clicked);
			button2.Location = new System.Drawing.Point(244, 161);
			button2.Name = "helpButton";
			button2.Size = new System.Drawing.Size(109, 23);
			button2.Text = "Help";
			button2.UseVisualStyleBackColor = true;
			button2.Click += new EventHandler(this.help_Clicked);
			this.mForm = new Form();
			System.Drawing.SizeF sizeF = new System.Drawing.SizeF(6f, 13f);
			this.mForm.AutoScaleDimensions = sizeF;
			this.mForm.AutoScaleMode = AutoScaleMode.Font;
			size = new Size(365, 196);
			this.mForm.ClientSize = size;
			this.mForm.Controls.Add(this.okButton);
			this.mForm.Controls.Add(button);
			this.mForm.Controls.Add(button2);
			this.mForm.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.mForm.ControlBox = false;
			this.mForm.Name = "Form1";
			this.mForm.Text = "Advanced Path Finding object";
			this.mForm.StartPosition = FormStartPosition.CenterScreen;
			this.mForm.ShowInTaskbar = false;
			this.mForm.Load += new EventHandler(this.form_Loaded);
			this.pictureBox1 = new PictureBox();
			point = new System.Drawing.Point(12, 22);
			this.pictureBox1.Location = point;
			this.pictureBox1.Name = "pictureBox1";
			size2 = new System.Drawing.Size(63, 63);
			this.pictureBox1.Size = size2;
			this.reflectionPictureBox = new PictureBox();
			location = new System.Drawing.Point(12, 85);
			this.reflectionPictureBox.Location = location;
			this.reflectionPictureBox.Name = "pictureBox2";
			size3 = new System.Drawing.Size(63, 63);
			this.reflectionPictureBox.Size = size3;
			this.mForm.Controls.Add(this.pictureBox1);
			this.mForm.Controls.Add(this.reflectionPictureBox);
			this.finalBmp = new Bitmap(63, 63);
			this.reflectionBmp = new Bitmap(63, 63);
			GroupBox groupBox2 = groupBox;
			System.Drawing.Size size13 = new System.Drawing.Size(268, 140);
			groupBox2.Size = size13;
			location2 = new System.Drawing.Point(84, 12);
			groupBox.Location = location2;
			groupBox.Text = "Information";
			groupBox.Name = "groupBox1";
			this.mForm.Controls.Add(groupBox);
			label2.Location = new System.Drawing.Point(6, 16);
			label2.Name = "infoLabel";
			size4 = new System.Drawing.Size(250, 47);
			label2.Size = size4;
			label2.Text = "The Advanced Path Finding object uses the A* path finding algorithm to find paths on a Map as a Unit using a Profile.";
			groupBox.Controls.Add(label2);
			label.Location = new System.Drawing.Point(6, 73);
			label.Name = "creditLabel";
			size5 = new System.Drawing.Size(257, 63);
			label.Size = size5;
			label.Text = string.Concat(new string[]
			{
				"Requires .NET 2.0 Framework",
				Environment.NewLine,
				"Programmed by Jane Doe (jane.doe@mail.example)",
				Environment.NewLine,
				"Concept && Support: John Smith",
				Environment.NewLine,
				"Copyright © 2007 Jane Doe"
			});
			groupBox.Controls.Add(label);
			this.ttimer = new Timer();
			this.ttimer.Tick += new EventHandler(this.timer_Tick);
			this.ttimer.Interval = 100;
			this.ttimer.Start();
		}
		
		private Bitmap Grid()
		{
			this.grid = new Bitmap(63, 63);
			Graphics graphics = Graphics.FromImage(this.grid);
			Color white = Color.White;
			graphics.Clear(white);
			Rectangle rect = new Rectangle(0, 0, 63, 63);
			Color lightGray = Color.LightGray;
			Color gray = Color.Gray;
			LinearGradientBrush linearGradientBrush = new LinearGradientBrush(rect, gray, lightGray, 0f);
			graphics.FillRectangle(linearGradientBrush, 0, 0, 63, 1);
			Color lightGray2 = Color.LightGray;
			Color gray2 = Color.Gray;
			LinearGradientBrush linearGradientBrush2 = new LinearGradientBrush(rect, gray2, lightGray2, 90f);
			graphics.FillRectangle(linearGradientBrush2, 0, 0, 1, 63);
			Color lightGray3 = Color.LightGray;
			Color gray3 = Color.Gray;
			LinearGradientBrush linearGradientBrush3 = new LinearGradientBrush(rect, lightGray3, gray3, 90f);
			graphics.FillRectangle(linearGradientBrush3, 62, 0, 1, 63);
			Color lightGray4 = Color.LightGray;
			Color gray4 = Color.Gray;
			LinearGradientBrush linearGradientBrush4 = new LinearGradientBrush(rect, gray4, lightGray4, 0f);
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
					Color black = Color.Black;
					SolidBrush brush = new SolidBrush(Color.FromArgb(random.Next(255), black));
					graphics.FillRectangle(brush, num2, num3, 5, 5);
					num3 += 6;
				}
				while (num3 <= 60);
				num2 += 6;
			}
			while (num2 <= 60);
			return this.grid;
		}
		
		private void form_Loaded(object sender, EventArgs e)
		{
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
				this.finalBmpG = Graphics.FromImage(this.finalBmp);
				Random random = new Random();
				if (this.startANew == true)
				{
					this.finalBmpG.DrawImage(this.Grid(), 0, 0, 63, 63);
					this.pathBmp = new Bitmap(63, 63);
					this.startAt.X = random.Next(10) * 6 + 2;
					this.startAt.Y = random.Next(10) * 6 + 2;
					this.startANew = false;
				}
				else
				{
					this.finalBmpG.DrawImage(this.grid, 0, 0, 63, 63);
				}
				this.pathBmpG = Graphics.FromImage(this.pathBmp);
				this.pathBmpG.FillRectangle(Brushes.Blue, this.startAt.X, this.startAt.Y, 5, 5);
				Point point = new Point();
				point = this.startAt;
				bool found = false;
				int num = 0;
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
				if (!found)
				{
					this.startANew = true;
				}
				this.finalBmpG.DrawImage(this.pathBmp, 0, 0, 63, 63);
				this.finalBmpG.DrawImage(this.ColourOverlay(), 0, 0, 63, 63);
				Color white = Color.White;
				Color transparency = Color.FromArgb(0, white);
				this.finalBmp.SetPixel(0, 0, transparency);
				Color white2 = Color.White;
				Color transparency2 = Color.FromArgb(0, white2);
				this.finalBmp.SetPixel(62, 0, transparency2);
				Color white3 = Color.White;
				Color transparency3 = Color.FromArgb(0, white3);
				this.finalBmp.SetPixel(62, 62, transparency3);
				Color white4 = Color.White;
				Color transparency4 = Color.FromArgb(0, white4);
				this.finalBmp.SetPixel(0, 62, transparency4);
				this.pictureBox1.Image = this.finalBmp;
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
		
		private Bitmap ColourOverlay()
		{
			if (this.colourOverlayBMP == null)
			{
				Bitmap bitmap = new Bitmap(63, 63);
				this.colourOverlayBMP = new Bitmap(63, 63);
				Graphics graphics = Graphics.FromImage(bitmap);
				System.Drawing.Drawing2D.ColorBlend colorBlend = new System.Drawing.Drawing2D.ColorBlend();
				Color[] array = new Color[7];
				Color pink = Color.Pink;
				array[0] = pink;
				Color red = Color.Red;
				array[1] = red;
				Color yellow = Color.Yellow;
				array[2] = yellow;
				Color green = Color.Green;
				array[3] = green;
				Color aqua = Color.Aqua;
				array[4] = aqua;
				Color blue = Color.Blue;
				array[5] = blue;
				Color purple = Color.Purple;
				array[6] = purple;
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
				Color white = Color.White;
				Color black = Color.Black;
				System.Drawing.Drawing2D.LinearGradientBrush linearGradientBrush = new System.Drawing.Drawing2D.LinearGradientBrush(rectangle, black, white, 220f);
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
