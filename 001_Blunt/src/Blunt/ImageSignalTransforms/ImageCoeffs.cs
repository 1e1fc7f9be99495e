namespace Blunt.ImageSignalTransforms
{
  // The coefficients an image analysis yields.
  public interface ImageCoeffs
  {
  }

  public enum ColourComponent
  {
    Red,
    Green,
    Blue
  }
}
