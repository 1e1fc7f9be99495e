using UnityEngine;

namespace Blunt.ImageSignalTransforms
{
  public struct FloatColour
  {
    public float red;
    public float green;
    public float blue;
    
    /// <summary>
    /// Scales the colour so its largest channel becomes 1. If every channel is 0, the division
    /// yields NaN.
    /// </summary>
    public void normalize()
    {
      float max = Mathf.Max(red, blue, green);
      this.red   /= max;
      this.green /= max;
      this.blue  /= max;
    }
    
    public static FloatColour operator* (FloatColour left, float scale) 
    {
      left.red *= scale;
      left.green *= scale;
      left.blue *= scale;
      return left;
    }
    
    public static FloatColour operator+ (FloatColour left, FloatColour right) 
    {
      left.red += right.red;
      left.green += right.green;
      left.blue += right.blue;
      return left;
    }
  }

  public class ColourImageCoeffs1D : ImageCoeffs
  {
    public CResizableContainer<double> red;
    public CResizableContainer<double> green;
    public CResizableContainer<double> blue;
    
    // Frequency domain information
    public CResizableContainer<double> ftRed;
    public CResizableContainer<double> ftGreen;
    public CResizableContainer<double> ftBlue;
    
    public ColourImageCoeffs1D()
    {
      red = new CResizableContainer<double>();
      green = new CResizableContainer<double>();
      blue = new CResizableContainer<double>();
    }
    
    // Ensures the RGB sizes are the same size. Also allocates a few extra spaces to
    // account for FFT calculations on this data since if the data is large already
    // then the time to reallocate it would not be worth the effort.
    public void ensureTimeSizes(long size)
    {
      // Sizes are rounded up to a power of two so the same buffers can feed the FFT. For example,
      // 100 becomes 128.
      size = MathExt.nextPowTwoInclusive(size);
      red.ensureSize(size);
      green.ensureSize(size);
      blue.ensureSize(size);
    }

    public void ensureFreqSizes(long size)
    {
      size = MathExt.nextPowTwoInclusive(size);
      // The frequency buffers are created only the first time something needs them, so
      // coefficients that are never transformed skip that allocation.
      if (ftRed ==  null)
      {
        ftRed = new CResizableContainer<double>();
        ftGreen = new CResizableContainer<double>();
        ftBlue = new CResizableContainer<double>();
      }
      
      ftRed.ensureSize(size);
      ftGreen.ensureSize(size);
      ftBlue.ensureSize(size);
    }
    
    public long bufferSize
    {
      get { return red.size(); }
      set { ensureTimeSizes(value);}
    }
  }
  
  public class ImageCoeffs1D : ImageCoeffs
  {
    public CResizableContainer<double> intensity;
    public CResizableContainer<double> ftIntensity;
    
    public ImageCoeffs1D()
    {
      intensity = new CResizableContainer<double>();
    }
    
    public void ensureTimeSizes(long size)
    {
      size = MathExt.nextPowTwoInclusive(size);
      intensity.ensureSize(size);
    }
    
    public void ensureFreqSizes(long size)
    {
      size = MathExt.nextPowTwoInclusive(size);
      if (ftIntensity ==  null)
      {
        ftIntensity = new CResizableContainer<double>();
      }
      
      ftIntensity.ensureSize(size);
    }
    
    public long bufferSize
    {
      get { return intensity.size(); }
      set { ensureTimeSizes(value);}
    }
  }
  
  public class FourierTransform1D
  {
    Lomont.LomontFFT fft;
    
    public FourierTransform1D()
    {
      fft = new Lomont.LomontFFT();
      // With A = 1 and B = -1, the library uses its signal-processing sign and scaling convention.
      fft.A = 1.0f;
      fft.B = -1.0f;
    }
    
    public void forward3D(ColourImageCoeffs1D data, bool copy = true)
    {
      // The FFT takes interleaved pairs of real and imaginary values, so it needs twice the sample
      // count.
      data.ensureFreqSizes(data.bufferSize * 2);
      double[] ftr = data.ftRed.getData();
      double[] ftg = data.ftGreen.getData();
      double[] ftb = data.ftBlue.getData();
      
      // Pass copy = false only when the ft buffers already hold interleaved data to transform
      // again.
      if (copy)
      {
        // Copy real components to double size buffers for processing 
        double[] r = data.red.getData();
        double[] g = data.green.getData();
        double[] b = data.blue.getData();
      
        // Interleave real and imaginary values
        for (var t = 0; t < data.bufferSize; t++)
        {
          ftr[t * 2] = r[t];
          ftg[t * 2] = g[t];
          ftb[t * 2] = b[t];

          // A real input signal gets zero imaginary parts.
          ftr[t * 2 + 1] = ftg[t * 2 + 1] = ftb[t * 2 + 1] = 0;
        }
      }
      
      fft.FFT(ftr, true);
      fft.FFT(ftg, true);
      fft.FFT(ftb, true);
    }
    
    public void forward1D(ImageCoeffs1D data, bool copy = true)
    {
      data.ensureFreqSizes(data.bufferSize * 2);
      double[] ft = data.ftIntensity.getData();
      
      if (copy)
      {
        // Copy real components to double size buffers for processing 
        double[] r = data.intensity.getData();
      
        // Interleave real and imaginary values
        for (var t = 0; t < data.bufferSize; t++)
        {
          ft[t * 2] = r[t];
          ft[t * 2 + 1] = 0;
        }
      }
      
      fft.FFT(ft, true);
    }
  }
  
  public class ColourAnalysis
  {
    public static ColourComponent majorColourComponent(ColourImageCoeffs1D image)
    {
      double[] r = image.red.getData();
      double[] g = image.green.getData();
      double[] b = image.blue.getData();
      
      double[] sum = new double[3];
      double[] tv = new double[3];
      int[] counter = new int[3];
      
      // A channel adds to its sum only after at least 3 consecutive entries with positive excess
      // over the mean of the other two. The weight then grows by one per extra entry: a run of
      // excesses 1,1,1,1 adds 1 + 2 = 3.
      for (int i = 0; i < image.bufferSize; ++i)
      {
        // Equation 13 in paper.
        tv[0] = r[i] - (b[i] + g[i]) * 0.5;
        tv[1] = g[i] - (b[i] + r[i]) * 0.5;
        tv[2] = b[i] - (r[i] + g[i]) * 0.5;
        
        // Do the thing using little guide here
        // http://codereview.stackexchange.com/questions/65274/using-extra-variables-to-reduce-conditional-checking
        for (int j = 0; j < 3; ++j)
        {
          if (tv[j] > 0) // True if contribution
          {
            ++counter[j]; // increase current counter
            if (counter[j] >= 3)
            {
              sum[j] += (1 + counter[j] - 3) * tv[j];
            }
          }
          else
          {
            counter[j] = 0; // clear if no contribution
          }
        }
      }
      
      // Pick largest from triple
      if (sum[0] > sum[1])
      {
        return sum[0] > sum[2] ? ColourComponent.Red : ColourComponent.Blue;
      }
      else
      {
        return sum[1] > sum[2] ? ColourComponent.Green : ColourComponent.Blue;
      }
    }
    
    // RGB Deviation as in equation 13 and summarised in eq. 15
    // PRJ = RGB / n
    public static FloatColour rgbDeviation(ColourImageCoeffs1D image)
    {
      double rv = 0;
      double gv = 0;
      double bv = 0;
      
      // Each positive excess is divided by the element count, so each channel holds the average
      // positive excess across all entries. An empty buffer gives an infinite reciprocal.
      double recn = 1.0 / image.bufferSize;
      
      double[] r = image.red.getData();
      double[] g = image.green.getData();
      double[] b = image.blue.getData();

      for (int i = 0; i < image.bufferSize; ++i)
      {
        double tv = r[i] - (b[i] + g[i]) * 0.5;
        rv += tv > 0 ? tv * recn : 0;
        
        tv = g[i] - (r[i] + b[i]) * 0.5;
        gv += tv > 0 ? tv * recn : 0;
        
        tv = b[i] - (r[i] + g[i]) * 0.5;
        bv += tv > 0 ? tv * recn : 0;
      }
      
      FloatColour fv;
      fv.red = (float)rv; fv.green = (float)gv; fv.blue = (float)bv;
      return fv;
    }
  }
  
  // Makes a box filter kernel brah
  public class ColourBoxFilterKernel1D
  {
    public struct BoxFilterSettings
    {
      public uint imageWidth;
      public uint imageHeight;
      public float offsetAxis;
      public bool swapAxis;
      public float kernelSize;
    }
    
    // Copy from two dimensional array
    public static void analyse(Color32[] image, ColourImageCoeffs1D coeffs, BoxFilterSettings settings)
    {
      uint boxHorizontalCount = (uint)coeffs.bufferSize;
      
      
      // Trying to display width and height appropriately for the input settings
      // (in testing I found that when layout was different axis wise to display
      // axis everything was innapropriately box filtered.
      // The try to word this is X is on the Y axis and Y on the X axis
      uint yAxis = settings.swapAxis ? settings.imageWidth  : settings.imageHeight;
      uint xAxis = settings.swapAxis ? settings.imageHeight : settings.imageWidth;
      
      // Kernel size in pixels
      uint kernelSizeInPixels  = System.Math.Max(1,(uint)(yAxis * settings.kernelSize));
      
      // Integer division leaves any leftover rows out of every box. For example, 480 rows over 64
      // boxes gives 7 rows each, and the last 32 rows are skipped.
      uint pixelsPerBox        = yAxis / boxHorizontalCount;
      
      uint clampKernelSize     = MathExt.min(kernelSizeInPixels, xAxis);
      
      // Space left over along x around the kernel, floored at zero.
      uint remainder           = (uint)System.Math.Max((int)(xAxis - clampKernelSize), 0);
      
      // The offset relative to the available remaining space
      long remainderOffset     = (long)System.Math.Round((remainder * 0.5) + remainder * settings.offsetAxis * 0.5);
      uint kernelOffset        = (uint)MathExt.confineTo(remainderOffset, 0, xAxis - clampKernelSize);
      
      // Divide the vertical columns in equal pixel amounts
      // boxHorizontalCount represents the width across the image
      double reciprocal = 1.0/(pixelsPerBox * clampKernelSize);
      
      for (uint i = 0; i < boxHorizontalCount; ++i)
      {
        double sumR = 0;
        double sumG = 0;
        double sumB = 0;
        
        if (settings.swapAxis == false)
        {
          for (uint j = 0; j < pixelsPerBox; ++j)
          {
            uint hMul = (j + (i * pixelsPerBox)) * settings.imageWidth;
            
            for (uint k = 0; k < clampKernelSize; ++k)
            {
              uint pixel = kernelOffset + k + hMul;
              
              sumR  += image[pixel].r;
              sumG  += image[pixel].g;
              sumB  += image[pixel].b;
            }
          }
        }
        else
        {
          // Swap axis to address width and height of image properly
          for (uint k = 0; k < clampKernelSize; ++k)
          {         
            uint hMul = (k + kernelOffset) * settings.imageWidth;      
  
            for (uint j = 0; j < pixelsPerBox; ++j)
            {            
              // The column index runs from the right edge (imageWidth - 1) leftwards, which
              // mirrors the boxes along x.
              uint pixel = settings.imageWidth - 1 - (j + (i * pixelsPerBox)) + hMul;

              sumR  += image[pixel].r;
              sumG  += image[pixel].g;
              sumB  += image[pixel].b;
            }
          }
        }
        
        // Divide by 255 since returning 0 to 1 dbles
        coeffs.red[i] = reciprocal * sumR / 255.0;
        coeffs.green[i] = reciprocal * sumG / 255.0;
        coeffs.blue[i] = reciprocal * sumB / 255.0;
      }
    }
    
    // Makes it so that height is the second portion of the array in a massive one dimensional array
    public static void analyse(Color32[] image, ImageCoeffs1D coeffs, BoxFilterSettings settings)
    {
      uint boxHorizontalCount = (uint)coeffs.bufferSize;
      
      
      // Trying to display width and height appropriately for the input settings
      // (in testing I found that when layout was different axis wise to display
      // axis everything was innapropriately box filtered.
      // The try to word this is X is on the Y axis and Y on the X axis
      uint yAxis = settings.swapAxis ? settings.imageWidth  : settings.imageHeight;
      uint xAxis = settings.swapAxis ? settings.imageHeight : settings.imageWidth;
      
      // Kernel size in pixels
      uint kernelSizeInPixels  = System.Math.Max(1,(uint)(yAxis * settings.kernelSize));
      
      uint pixelsPerBox        = yAxis / boxHorizontalCount;
      
      uint clampKernelSize     = MathExt.min(kernelSizeInPixels, xAxis);
      
      // Space left over along x around the kernel, floored at zero.
      uint remainder           = (uint)System.Math.Max((int)(xAxis - clampKernelSize), 0);

      // The offset relative to the available remaining space
      long remainderOffset     = (long)System.Math.Round((remainder * 0.5) + remainder * settings.offsetAxis * 0.5);
      uint kernelOffset        = (uint)MathExt.confineTo(remainderOffset, 0, xAxis - clampKernelSize);
      
      // Divide the vertical columns in equal pixel amounts
      // boxHorizontalCount represents the width across the image
      double reciprocal = 1.0/(pixelsPerBox * clampKernelSize);
      
      for (uint i = 0; i < boxHorizontalCount; ++i)
      {
        double sum = 0;
        
        if (settings.swapAxis == false)
        {
          for (uint j = 0; j < pixelsPerBox; ++j)
          {
            uint hMul = (j + (i * pixelsPerBox)) * settings.imageWidth;
            
            for (uint k = 0; k < clampKernelSize; ++k)
            {
              uint pixel = kernelOffset + k + hMul;
              
              sum  += image[pixel].r + image[pixel].g + image[pixel].b;
            }
          }
        }
        else
        {
          // Swap axis to address width and height of image properly
          for (uint k = 0; k < clampKernelSize; ++k)
          {         
            uint hMul = (k + kernelOffset) * settings.imageWidth;      
  
            for (uint j = 0; j < pixelsPerBox; ++j)
            {            
              uint pixel = settings.imageWidth - 1 - (j + (i * pixelsPerBox)) + hMul;

              sum  += image[pixel].r + image[pixel].g + image[pixel].b;
            }
          }
        }
        
        // Divide by 765 = 3 * 255 since returning 0 to 1 doubles
        coeffs.intensity[i] = reciprocal * sum / 765.0;
      }
    }
  }
}
