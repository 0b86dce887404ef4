/*
 * Two lookup tables: GetLevelWeight maps a bead count to a weight, and GetJointName maps a joint
 * index to a resource string.
 */
using System;
using System.Text;

public sealed class JointHelpers {
    /// <summary>
    /// Counts 1–2 give 1, 3–4 give 2, 5–6 give 4, 7–8 give 1 and 9 gives 8; zero, negative or
    /// larger counts fall through to 1.
    /// </summary>
    public static int GetLevelWeight(int numBeads)
    {
        switch (numBeads)
        {
            case 1:
            case 2:
                return 1;

            case 3:
            case 4:
                return 2;

            case 5:
            case 6:
                return 4;

            case 7:
            case 8:
                return 1;

            case 9:
                return 8;
        }
        return 1;
    }

    /// <summary>
    /// Only the listed indices have their own string; gaps such as 8, 10 and 11, and anything
    /// outside 1–18, return the shared default key.
    /// </summary>
    public static String GetJointName(int jointIndex)
    {
        switch (jointIndex)
        {
            case 1:
                return ResourceStrings4.GetString(-194563354);
            case 2:
                return ResourceStrings4.GetString(-194556647);
            case 3:
                return ResourceStrings4.GetString(-194563343);
            case 4:
                return ResourceStrings4.GetString(-194556651);
            case 5:
                return ResourceStrings4.GetString(-194556659);
            case 6:
                return ResourceStrings4.GetString(-194556638);
            case 7:
                return ResourceStrings4.GetString(-194556609);
            case 9:
                return ResourceStrings4.GetString(-194556596);
            case 12:
                return ResourceStrings4.GetString(-194556583);
            case 13:
                return ResourceStrings4.GetString(-194556587);
            case 14:
                return ResourceStrings4.GetString(-194556574);
            case 15:
                return ResourceStrings4.GetString(-194556545);
            case 16:
                return ResourceStrings4.GetString(-194556544);
            case 17:
                return ResourceStrings4.GetString(-194556517);
            case 18:
                return ResourceStrings4.GetString(-194556521);
        }

        return ResourceStrings4.GetString(-194563352);
    }
}
