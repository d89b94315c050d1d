using System.Collections.Generic;

namespace nsUdpComm
{
    public class IPAddressComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (string.IsNullOrEmpty(x) || string.IsNullOrEmpty(y))
                return string.Compare(x, y);

            string[] xParts = x.Split('.');
            string[] yParts = y.Split('.');

            if (xParts.Length >= 4 && yParts.Length >= 4)
            {
                for (int i = 0; i < 4; i++)
                {
                    // A part that fails to parse on either side is skipped, and later parts
                    // decide.
                    if (int.TryParse(xParts[i], out int xPart) && int.TryParse(yParts[i], out int yPart))
                    {
                        if (xPart != yPart)
                        {
                            return xPart.CompareTo(yPart);
                        }
                    }
                }
            }

            return string.Compare(x, y);
        }
    }
}
