/*
 * Runs a modal dialog that lets the user build an RGB color with three sliders and three text
 * boxes, pick one of fourteen palette buttons, or reuse one of four recently chosen colors. The
 * current value lives in _color. setColor pushes a whole color into all six inputs and the
 * preview, while each slider or text box handler changes one channel and mirrors it into its
 * partner control. Each input's IsEnabled flag also serves as a re-entrancy guard: code disables a
 * control while writing to it, and that control's change handler returns early, so the slider and
 * text box never update each other in a loop. On OK the chosen color is recorded in a static
 * recent list shared by every instance and matched against the palette to fill ColorName.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace BackingTrackWorkstation
{
  /// <summary>
  /// Interaction logic for dorrivioColorPicker.xaml
  /// </summary>
  public partial class dorrivioColorPicker : Window
  {
    /// <summary>
    /// Exposes the working color. Reading returns a copy of the _color struct, and assigning routes
    /// through setColor so the inputs and preview stay in step with it.
    /// </summary>
    public Color Color1
    {
      get { return this._color; }
      set
      {
        this.setColor(value);
      }
    }

    /// <summary>
    /// Working color that the handlers edit one channel at a time. FromRgb gives full alpha, so the
    /// starting value is opaque black.
    /// </summary>
    private Color _color = Color.FromRgb(0, 0, 0);

    /// <summary>
    /// Set only when OK is clicked: it holds the label of the palette button whose color matches,
    /// and stays empty when the color is not on the palette.
    /// </summary>
    public string ColorName = "";

    /// <summary>
    /// Opens on black. InitializeComponent must run first so the named controls exist before
    /// setColor and initLastUsedColors write to them.
    /// </summary>
    public dorrivioColorPicker()
    {
      this.InitializeComponent();
      this.setColor(this._color);

      this.initLastUsedColors();
    }

    /// <summary>
    /// Opens on the caller's color instead of black, with the same setup order as the default
    /// constructor.
    /// </summary>
    public dorrivioColorPicker(Color OrigColor)
    {
      this.InitializeComponent();
      this.setColor(OrigColor);

      this.initLastUsedColors();
    }

    /// <summary>
    /// Disables all six inputs before writing to them so their change handlers return at once
    /// instead of each writing back a single channel. They are enabled again only after _color
    /// holds the new value. The alpha of NewColor is kept in _color and the preview, although no
    /// input shows it.
    /// </summary>
    private void setColor(Color NewColor)
    {
      this.txtR.IsEnabled = false;
      this.txtG.IsEnabled = false;
      this.txtB.IsEnabled = false;
      this.sldR.IsEnabled = false;
      this.sldG.IsEnabled = false;
      this.sldB.IsEnabled = false;

      this.txtR.Text = NewColor.R.ToString();
      this.txtG.Text = NewColor.G.ToString();
      this.txtB.Text = NewColor.B.ToString();

      this.sldR.Value = NewColor.R;
      this.sldG.Value = NewColor.G;
      this.sldB.Value = NewColor.B;

      this.rectColor.Fill = new SolidColorBrush(NewColor);

      this._color = NewColor;

      this.txtR.IsEnabled = true;
      this.txtG.IsEnabled = true;
      this.txtB.IsEnabled = true;
      this.sldR.IsEnabled = true;
      this.sldG.IsEnabled = true;
      this.sldB.IsEnabled = true;
    }

    /// <summary>
    /// Records the color in the recent list, then looks up its name. Setting DialogResult to true
    /// ends ShowDialog with a true result, after which the caller can read Color1 and ColorName.
    /// </summary>
    private void BtnOk_Click(object sender, RoutedEventArgs e)
    {
      this.updateLastUsed();
      this.getColorName(this._color);
      this.DialogResult = true;
    }

    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
      // Leaves the static recent list untouched and ColorName empty, so a cancelled dialog records
      // nothing.
      this.DialogResult = false;
    }

    /// <summary>
    /// The four recent colors, newest first. They are static, so every picker window in the process
    /// shares them, and all start as white.
    /// </summary>
    private static Color lastUsedColor1 = Color.FromRgb(255, 255, 255);
    private static Color lastUsedColor2 = Color.FromRgb(255, 255, 255);
    private static Color lastUsedColor3 = Color.FromRgb(255, 255, 255);
    private static Color lastUsedColor4 = Color.FromRgb(255, 255, 255);

    /// <summary>
    /// Paints the recent buttons from the static list only at construction. Colors saved by an OK
    /// click therefore appear the next time a picker opens, not in the window already open.
    /// </summary>
    private void initLastUsedColors()
    {
      this.btnLastUsed1.Background = new SolidColorBrush(lastUsedColor1);
      this.btnLastUsed2.Background = new SolidColorBrush(lastUsedColor2);
      this.btnLastUsed3.Background = new SolidColorBrush(lastUsedColor3);
      this.btnLastUsed4.Background = new SolidColorBrush(lastUsedColor4);
    }

    /// <summary>
    /// Moves the working color to the front of the recent list without duplicating it. Example with
    /// list A, B, C, D: picking A changes nothing, picking C gives C, A, B, D, and picking a new
    /// color E gives E, A, B, C, dropping D.
    /// </summary>
    private void updateLastUsed()
    {
      // Palette colors already have their own buttons, so they are never stored here.
      if (this.isStandardColor(this._color))
      {
        return;
      }
      if (this._color == lastUsedColor1)
      {
        return;
      }
      // Second place: swap the first two.
      if (this._color == lastUsedColor2)
      {
        lastUsedColor2 = lastUsedColor1;
        lastUsedColor1 = this._color;
        return;
      }
      // Third place: rotate the first three, and the fourth slot keeps its color.
      if (this._color == lastUsedColor3)
      {
        lastUsedColor3 = lastUsedColor2;
        lastUsedColor2 = lastUsedColor1;
        lastUsedColor1 = this._color;
        return;
      }
      // Reached for a new color or a fourth-place match. Everything shifts down one slot, so
      // picking D from A, B, C, D gives D, A, B, C with no duplicate.
      lastUsedColor4 = lastUsedColor3;
      lastUsedColor3 = lastUsedColor2;
      lastUsedColor2 = lastUsedColor1;
      lastUsedColor1 = this._color;
    }

    /// <summary>
    /// Compares against the Background of each palette button, so the palette is defined by the
    /// window's markup. Each of those backgrounds must be a SolidColorBrush, or the as cast yields
    /// null and reading Color throws.
    /// </summary>
    private bool isStandardColor(Color color1)
    {
      SolidColorBrush brush1;
      brush1 = this.btnWhite.Background as SolidColorBrush;
      if (color1 == brush1.Color)
      {
        return true;
      }
      
      brush1 = this.btnBlack.Background as SolidColorBrush;
      if (color1 == brush1.Color)
      {
        return true;
      }
      
      brush1 = this.btnRed.Background as SolidColorBrush;
      if (color1 == brush1.Color)
      {
        return true;
      }
      
      brush1 = this.btnOrange.Background as SolidColorBrush;
      if (color1 == brush1.Color)
      {
        return true;
      }
      
      brush1 = this.btnYellow.Background as SolidColorBrush;
      if (color1 == brush1.Color)
      {
        return true;
      }
      
      brush1 = this.btnChartreuse.Background as SolidColorBrush;
      if (color1 == brush1.Color)
      {
        return true;
      }
      
      brush1 = this.btnGreen.Background as SolidColorBrush;
      if (color1 == brush1.Color)
      {
        return true;
      }
      
      brush1 = this.btnSpringGreen.Background as SolidColorBrush;
      if (color1 == brush1.Color)
      {
        return true;
      }
      
      brush1 = this.btnCyan.Background as SolidColorBrush;
      if (color1 == brush1.Color)
      {
        return true;
      }
      
      brush1 = this.btnAzure.Background as SolidColorBrush;
      if (color1 == brush1.Color)
      {
        return true;
      }
      
      brush1 = this.btnBlue.Background as SolidColorBrush;
      if (color1 == brush1.Color)
      {
        return true;
      }
      
      brush1 = this.btnPurple.Background as SolidColorBrush;
      if (color1 == brush1.Color)
      {
        return true;
      }
      
      brush1 = this.btnMagenta.Background as SolidColorBrush;
      if (color1 == brush1.Color)
      {
        return true;
      }
      
      brush1 = this.btnDrkMagenta.Background as SolidColorBrush;
      if (color1 == brush1.Color)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Unlike isStandardColor, it does not stop at the first match but checks every button, so if
    /// two buttons shared a color the later label would win. Some labels differ from the button
    /// names; for example, the Chartreuse button yields Yellow-Green and the SpringGreen button
    /// yields Teal.
    /// </summary>
    private void getColorName(Color color1)
    {
      // Reset first, so a color off the palette ends with an empty name.
      this.ColorName = "";

      SolidColorBrush brush1;
      brush1 = this.btnWhite.Background as SolidColorBrush;
      if (color1 == brush1.Color)
      {
        this.ColorName = "White";
      }
      
      brush1 = this.btnBlack.Background as SolidColorBrush;
      if (color1 == brush1.Color)
      {
        this.ColorName = "Black";
      }

      brush1 = this.btnRed.Background as SolidColorBrush;
      if (color1 == brush1.Color)
      {
        this.ColorName = "Red";
      }

      brush1 = this.btnOrange.Background as SolidColorBrush;
      if (color1 == brush1.Color)
      {
        this.ColorName = "Orange";
      }

      brush1 = this.btnYellow.Background as SolidColorBrush;
      if (color1 == brush1.Color)
      {
        this.ColorName = "Yellow";
      }

      brush1 = this.btnChartreuse.Background as SolidColorBrush;
      if (color1 == brush1.Color)
      {
        this.ColorName = "Yellow-Green";
      }

      brush1 = this.btnGreen.Background as SolidColorBrush;
      if (color1 == brush1.Color)
      {
        this.ColorName = "Green";
      }

      brush1 = this.btnSpringGreen.Background as SolidColorBrush;
      if (color1 == brush1.Color)
      {
        this.ColorName = "Teal";
      }

      brush1 = this.btnCyan.Background as SolidColorBrush;
      if (color1 == brush1.Color)
      {
        this.ColorName = "Cyan";
      }

      brush1 = this.btnAzure.Background as SolidColorBrush;
      if (color1 == brush1.Color)
      {
        this.ColorName = "Light-Blue";
      }

      brush1 = this.btnBlue.Background as SolidColorBrush;
      if (color1 == brush1.Color)
      {
        this.ColorName = "Blue";
      }

      brush1 = this.btnPurple.Background as SolidColorBrush;
      if (color1 == brush1.Color)
      {
        this.ColorName = "Purple";
      }

      brush1 = this.btnMagenta.Background as SolidColorBrush;
      if (color1 == brush1.Color)
      {
        this.ColorName = "Magenta";
      }

      brush1 = this.btnDrkMagenta.Background as SolidColorBrush;
      if (color1 == brush1.Color)
      {
        this.ColorName = "Violet";
      }
    }

    /// <summary>
    /// Applies the slider's position to the red channel and mirrors it into the text box. The green
    /// and blue sliders follow the same steps.
    /// </summary>
    private void SldR_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      // Prevent processing during initial setup or when disabled
      if (!sldR.IsEnabled)
        return;

      // The cast drops any fractional part of the slider value, so 127.8 stores 127, and the text
      // box shows that truncated number.
      this._color.R = (byte)this.sldR.Value;

      // Update text box without triggering TextChanged
      this.txtR.IsEnabled = false;
      this.txtR.Text = this._color.R.ToString();
      this.txtR.IsEnabled = true;

      // Update color preview
      this.rectColor.Fill = new SolidColorBrush(this._color);
    }

    private void SldG_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      // Prevent processing during initial setup or when disabled
      if (!sldG.IsEnabled)
        return;

      this._color.G = (byte)this.sldG.Value;

      // Update text box without triggering TextChanged
      this.txtG.IsEnabled = false;
      this.txtG.Text = this._color.G.ToString();
      this.txtG.IsEnabled = true;

      // Update color preview
      this.rectColor.Fill = new SolidColorBrush(this._color);
    }

    private void SldB_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      // Prevent processing during initial setup or when disabled
      if (!sldB.IsEnabled)
        return;

      this._color.B = (byte)this.sldB.Value;

      // Update text box without triggering TextChanged
      this.txtB.IsEnabled = false;
      this.txtB.Text = this._color.B.ToString();
      this.txtB.IsEnabled = true;

      // Update color preview
      this.rectColor.Fill = new SolidColorBrush(this._color);
    }

    /// <summary>
    /// Applies typed red values on every keystroke, so the slider and preview follow while the user
    /// types.
    /// </summary>
    private void TxtR_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
      // Prevent processing during initial setup
      if (!txtR.IsEnabled)
        return;

      // Text that does not parse as an integer, such as an empty box or 12a, leaves the red
      // channel and slider unchanged until LostFocus restores the text.
      if (Int32.TryParse(this.txtR.Text, out int iTemp))
      {
        // Clamps into the byte range before the cast, so typing 300 gives 255 and -5 gives 0. The
        // box keeps showing the typed text until it loses focus.
        iTemp = iTemp < 0 ? 0 : iTemp;
        iTemp = iTemp > 255 ? 255 : iTemp;

        this._color.R = (byte)iTemp;

        // Update slider without triggering ValueChanged
        this.sldR.IsEnabled = false;
        this.sldR.Value = iTemp;
        this.sldR.IsEnabled = true;

        // Update color preview
        this.rectColor.Fill = new SolidColorBrush(this._color);
      }
    }

    /// <summary>
    /// Rewrites the box with the stored channel, which turns an entry such as 300 into 255 and
    /// replaces unparsable text with the last accepted value. The box is disabled during the write
    /// so TextChanged does not parse it again.
    /// </summary>
    private void TxtR_LostFocus(object sender, RoutedEventArgs e)
    {
      // Validate the text when focus is lost
      this.txtR.IsEnabled = false;
      this.txtR.Text = this._color.R.ToString();
      this.txtR.IsEnabled = true;
    }

    private void TxtG_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
      // Prevent processing during initial setup
      if (!txtG.IsEnabled)
        return;

      // Green works like the red text box: unparsable text is ignored, and parsed values are
      // clamped to 0 through 255 before the slider moves.
      if (Int32.TryParse(this.txtG.Text, out int iTemp))
      {
        iTemp = iTemp < 0 ? 0 : iTemp;
        iTemp = iTemp > 255 ? 255 : iTemp;

        this._color.G = (byte)iTemp;

        // Update slider without triggering ValueChanged
        this.sldG.IsEnabled = false;
        this.sldG.Value = iTemp;
        this.sldG.IsEnabled = true;

        // Update color preview
        this.rectColor.Fill = new SolidColorBrush(this._color);
      }
    }

    private void TxtG_LostFocus(object sender, RoutedEventArgs e)
    {
      // Validate the text when focus is lost
      this.txtG.IsEnabled = false;
      this.txtG.Text = this._color.G.ToString();
      this.txtG.IsEnabled = true;
    }

    private void TxtB_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
      // Prevent processing during initial setup
      if (!txtB.IsEnabled)
        return;

      // Blue follows the same parse, clamp and slider-sync steps as red and green.
      if (Int32.TryParse(this.txtB.Text, out int iTemp))
      {
        iTemp = iTemp < 0 ? 0 : iTemp;
        iTemp = iTemp > 255 ? 255 : iTemp;

        this._color.B = (byte)iTemp;

        // Update slider without triggering ValueChanged
        this.sldB.IsEnabled = false;
        this.sldB.Value = iTemp;
        this.sldB.IsEnabled = true;

        // Update color preview
        this.rectColor.Fill = new SolidColorBrush(this._color);
      }
    }

    private void TxtB_LostFocus(object sender, RoutedEventArgs e)
    {
      // Validate the text when focus is lost
      this.txtB.IsEnabled = false;
      // Same restore step for the blue channel, so after focus leaves, the box always matches the
      // stored byte.
      this.txtB.Text = this._color.B.ToString();
      this.txtB.IsEnabled = true;
    }

    /// <summary>
    /// Each palette handler loads the color from its own button's Background. Recoloring a button
    /// in markup therefore changes what it picks, what isStandardColor treats as standard, and
    /// which name getColorName reports.
    /// </summary>
    private void BtnWhite_Click(object sender, RoutedEventArgs e)
    {
      SolidColorBrush brush1;
      brush1 = this.btnWhite.Background as SolidColorBrush;
      this.setColor(brush1.Color);
    }

    private void BtnBlack_Click(object sender, RoutedEventArgs e)
    {
      SolidColorBrush brush1;
      brush1 = this.btnBlack.Background as SolidColorBrush;
      this.setColor(brush1.Color);
    }

    private void BtnRed_Click(object sender, RoutedEventArgs e)
    {
      SolidColorBrush brush1;
      brush1 = this.btnRed.Background as SolidColorBrush;
      this.setColor(brush1.Color);
    }

    private void BtnOrange_Click(object sender, RoutedEventArgs e)
    {
      SolidColorBrush brush1;
      brush1 = this.btnOrange.Background as SolidColorBrush;
      this.setColor(brush1.Color);
    }

    private void BtnYellow_Click(object sender, RoutedEventArgs e)
    {
      SolidColorBrush brush1;
      brush1 = this.btnYellow.Background as SolidColorBrush;
      this.setColor(brush1.Color);
    }

    private void BtnChartreuse_Click(object sender, RoutedEventArgs e)
    {
      SolidColorBrush brush1;
      brush1 = this.btnChartreuse.Background as SolidColorBrush;
      this.setColor(brush1.Color);
    }

    private void BtnGreen_Click(object sender, RoutedEventArgs e)
    {
      SolidColorBrush brush1;
      brush1 = this.btnGreen.Background as SolidColorBrush;
      this.setColor(brush1.Color);
    }

    private void BtnSpringGreen_Click(object sender, RoutedEventArgs e)
    {
      SolidColorBrush brush1;
      brush1 = this.btnSpringGreen.Background as SolidColorBrush;
      this.setColor(brush1.Color);
    }

    private void BtnCyan_Click(object sender, RoutedEventArgs e)
    {
      SolidColorBrush brush1;
      brush1 = this.btnCyan.Background as SolidColorBrush;
      this.setColor(brush1.Color);
    }

    private void BtnAzure_Click(object sender, RoutedEventArgs e)
    {
      SolidColorBrush brush1;
      brush1 = this.btnAzure.Background as SolidColorBrush;
      this.setColor(brush1.Color);
    }

    private void BtnBlue_Click(object sender, RoutedEventArgs e)
    {
      SolidColorBrush brush1;
      brush1 = this.btnBlue.Background as SolidColorBrush;
      this.setColor(brush1.Color);
    }

    private void BtnPurple_Click(object sender, RoutedEventArgs e)
    {
      SolidColorBrush brush1;
      brush1 = this.btnPurple.Background as SolidColorBrush;
      this.setColor(brush1.Color);
    }

    private void BtnMagenta_Click(object sender, RoutedEventArgs e)
    {
      SolidColorBrush brush1;
      brush1 = this.btnMagenta.Background as SolidColorBrush;
      this.setColor(brush1.Color);
    }

    private void BtnDrkMagenta_Click(object sender, RoutedEventArgs e)
    {
      SolidColorBrush brush1;
      brush1 = this.btnDrkMagenta.Background as SolidColorBrush;
      this.setColor(brush1.Color);
    }

    /// <summary>
    /// The recent buttons were painted from the static list when the window opened, so they offer
    /// colors saved before this dialog. Any slot not yet filled yields white.
    /// </summary>
    private void BtnLastUsed1_Click(object sender, RoutedEventArgs e)
    {
      SolidColorBrush brush1;
      brush1 = this.btnLastUsed1.Background as SolidColorBrush;
      this.setColor(brush1.Color);
    }

    private void BtnLastUsed2_Click(object sender, RoutedEventArgs e)
    {
      SolidColorBrush brush1;
      brush1 = this.btnLastUsed2.Background as SolidColorBrush;
      this.setColor(brush1.Color);
    }

    private void BtnLastUsed3_Click(object sender, RoutedEventArgs e)
    {
      SolidColorBrush brush1;
      brush1 = this.btnLastUsed3.Background as SolidColorBrush;
      this.setColor(brush1.Color);
    }

    private void BtnLastUsed4_Click(object sender, RoutedEventArgs e)
    {
      SolidColorBrush brush1;
      brush1 = this.btnLastUsed4.Background as SolidColorBrush;
      this.setColor(brush1.Color);
    }
  }
}
