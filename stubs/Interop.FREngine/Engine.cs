// Stand-in for the OCR engine's interop (Interop.FREngine), declared so that the project builds;
// the OCR issue hands recognition on to tesseract.
using System;

namespace Interop.FREngine
{
    public class Engine
    {
    }
}
