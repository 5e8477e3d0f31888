/*
 * Turns a bitmap's red channel into a strength between two bounds, for a brush that is keyed and
 * named within a cPFO. The constructor takes the name only if no other brush in the PFO has it,
 * ignoring case, and it loads the image when a path is given. RotateFlip changes the bitmap in
 * place and then makes each unit obstacle that draws from this brush recache its strengths.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

[Serializable()]
public sealed partial class StrengthBrush : cStrengthBrush
{
    private string mName;
    private ushort mKey;
    private System.Drawing.Bitmap mBitmap;
    private cPFO mPFO;
    private bool mLastLoadedOK;

    public StrengthBrush(ref cPFO lPFO, ushort lKey, string lName, string lImageFile)
    {
        mPFO = lPFO;
        mKey = lKey;
        // A taken name leaves the brush with an empty name. An empty path leaves mBitmap null and
        // LastImageLoadedOK false.
        mName = "";
        if (FreeName(lName))
        {
            mName = lName;
        }
        if (lImageFile != "")
        {
            try
            {
                mBitmap = new Bitmap(lImageFile);
                mLastLoadedOK = true;
            }
            catch (Exception)
            {
                mLastLoadedOK = false;
            }
        }
    }

    /// <summary>
    /// Returns true at once for an empty name without touching mPFO, which lets ParentlessDeepClone
    /// pass a null PFO; any other name needs mPFO to be set.
    /// </summary>
    private bool FreeName(string lName)
    {
        bool Return;
        Return = true;
        if (lName == "")
            return Return;
        short h = 0;
        while (h <= Convert.ToInt16(mPFO.StrengthBrushes.Count - 1))
        {
            if ((mPFO.StrengthBrushes.Values[h]).Name.ToUpper() == lName.ToUpper())
                return false;
            h = (short)(h + 1);
        }

        return Return;
    }

    public override string Name
    {
        get
        {
            return mName;
        }
        set
        {
            mName = value;
        }
    }

    public cPFO SetPFO
    {
        set
        {
            mPFO = value;
        }
    }

    public bool LastImageLoadedOK
    {
        get
        {
            return mLastLoadedOK;
        }
        set
        {
            mLastLoadedOK = value;
        }
    }

    public override ushort Key
    {
        get
        {
            return mKey;
        }
        set
        {
            mKey = value;
        }
    }

    public float StrengthAt(ref float xPercent, ref float yPercent, ref float weakestStrength, ref float strongestStrength)
    {
        double nRes;
        short nRedValue;
        // Percentages from 0 to 1 map onto pixel indices; 0.5 on a 101-pixel width gives column
        // 50. Values outside that range make GetPixel throw.
        Color nPixel = mBitmap.GetPixel(Convert.ToInt32(((mBitmap.Width - 1) * xPercent)), Convert.ToInt32(((mBitmap.Height - 1) * yPercent)));
        nRedValue = nPixel.R;
        // Red 0 gives weakestStrength and red 255 gives strongestStrength; red 51 with bounds 1
        // and 6 gives 0.8*1 + 0.2*6 = 2.
        nRes = nRedValue / 255d;
        return Convert.ToSingle((1d - nRes) * weakestStrength + (strongestStrength * nRes));
    }

    public void RotateFlip(RotateFlipType lRotateFlip)
    {
        if (mBitmap != null)
        {
            mBitmap.RotateFlip(lRotateFlip);
            foreach (cUnit nUnit in mPFO.Units.Values)
            {
                if (nUnit.SelfObstacle.SBrush == mKey && nUnit.SelfObstacle.GradientStyle == cUnit.eGradient.Brush)
                {
                    nUnit.SelfObstacle.CacheStrengths();
                }
            }
        }
    }

    /// <summary>
    /// The copy keeps the key and the load flag and gets its own copy of the bitmap, but it has no
    /// PFO and an empty name. It needs a PFO through SetPFO before RotateFlip, which walks
    /// mPFO.Units.
    /// </summary>
    public StrengthBrush ParentlessDeepClone()
    {
        StrengthBrush result;
        cPFO nPFO = null;
        string nEmptyString;
        nEmptyString = "";
        result = new StrengthBrush(ref nPFO, Key, nEmptyString, nEmptyString);
        Bitmap nBitmap;
        nBitmap = mBitmap;
        if (nBitmap != null)
        {
            result.mBitmap = new Bitmap(nBitmap);
        }

        result.mLastLoadedOK = mLastLoadedOK;
        return result;
    }
}
