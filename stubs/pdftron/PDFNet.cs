// Stand-in for pdftron's PDFNet (namespace pdftron): Initialize always refuses, so no key and no stand-in passes the licence check.
using System;

namespace pdftron
{
    public static class PDFNet
    {
        public static void Initialize(string licenseKey)
        {
            throw new InvalidOperationException("pdftron is a stand-in here: PDFNet.Initialize refuses every key.");
        }
    }
}
