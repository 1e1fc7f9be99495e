using System;
using Mono.Simd;

namespace Blunt.Synthesis
{
  // Constant lanes for the vector loops.
  public static class SimdExt
  {
    public static readonly Vector4f vOne = new Vector4f(1f);
    public static readonly Vector4f vPi = new Vector4f((float)Math.PI);
    public static readonly Vector4f vPiTwo = new Vector4f(MathExt.fPiTwo);
    public static readonly Vector4f vPiTwoRec = new Vector4f(MathExt.fPiTwoRec);
    public static readonly Vector4f vLN2Rec = new Vector4f((float)(1 / Math.Log(2)));
    public static readonly Vector4f vAllBits = (Vector4f)new Vector4ui(0xFFFFFFFFu);
    public static readonly Vector4f vNoBits = (Vector4f)new Vector4ui(0u);
    // Every bit but the sign, so x & vSignMask is |x|.
    public static readonly Vector4f vSignMask = (Vector4f)new Vector4ui(0x7FFFFFFFu);
  }
}
