// Stand-in for the licence classes of the Aspose libraries (Words, BarCode, Pdf, Imaging, Cells,
// Slides, Email, CAD). SetLicense is a licence check: no licence can be had here, so every call
// refuses, whatever the file.
using System;

namespace Stubs
{
    public abstract class LicenseBase
    {
        public void SetLicense(string licenseName)
        {
            throw new InvalidOperationException("The licence '" + licenseName + "' is refused: no Aspose licence is available in this build.");
        }
    }
}

namespace Aspose.Words { public class License : Stubs.LicenseBase { } }
namespace Aspose.BarCode { public class License : Stubs.LicenseBase { } }
namespace Aspose.Pdf { public class License : Stubs.LicenseBase { } }
namespace Aspose.Imaging { public class License : Stubs.LicenseBase { } }
namespace Aspose.Cells { public class License : Stubs.LicenseBase { } }
namespace Aspose.Slides { public class License : Stubs.LicenseBase { } }
namespace Aspose.Email { public class License : Stubs.LicenseBase { } }
namespace Aspose.CAD { public class License : Stubs.LicenseBase { } }
