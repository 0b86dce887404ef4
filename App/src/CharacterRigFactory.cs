using System;
using System.Text;
using System.Windows;
using evveTix;
using evveTix.ModelData;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;

public sealed class CharacterRigFactory : MotionRetargeter
{
    public CharacterRigFactory(Character3D character, Skeleton skeleton)
        : base(character, skeleton, CreateTransferProfile(character, skeleton))
    {
    }

    /// <summary>
    /// Builds the transfer profile in a fixed order, torso and head first, then legs, arms and the
    /// named extra bones. Every item uses the same pair of values 1, 1.
    /// </summary>
    private static MotionTransferProfile CreateTransferProfile(Character3D a, Skeleton skeleton)
    {
       
        MotionTransferProfile bodyParts = new MotionTransferProfile();
        
        bodyParts.AddItem(a.Root, "Root", 1, 1);
        
        // LowerSpine is added only when the skeleton contains it; IndexOf returns -1 when the bone
        // is missing. Every other bone is added unconditionally.
        if (skeleton.IndexOf("LowerSpine") >= 0)
            bodyParts.AddItem(a.LowerSpine, "LowerSpine", 1, 1);

        bodyParts.AddItem(a.MiddleSpine, "MiddleSpine", 1, 1);
        bodyParts.AddItem(a.Chest, "Chest", 1, 1);
        bodyParts.AddItem(a.Neck, "Neck", 1, 1);
        bodyParts.AddItem(a.Head, "Head", 1, 1);

        //legs
        bodyParts.AddItem(a.LThigh, "LThigh", 1, 1);
        bodyParts.AddItem(a.LShin, "LShin", 1, 1);
        bodyParts.AddItem(a.LFoot, "LFoot", 1, 1);
        bodyParts.AddItem(a.LToe, "LToe", 1, 1);
        bodyParts.AddItem(a.RThigh, "RThigh", 1, 1);
        bodyParts.AddItem(a.RShin, "RShin", 1, 1);
        bodyParts.AddItem(a.RFoot, "RFoot", 1, 1);
        bodyParts.AddItem(a.RToe, "RToe", 1, 1);

        //arms

        bodyParts.AddItem(a.LClavicle, "LClavicle", 1, 1);
        bodyParts.AddItem(a.LShoulder, "LShoulder", 1, 1);
        bodyParts.AddItem(a.LForearm, "LForearm", 1, 1);
        bodyParts.AddItem(a.LHand, "LHand", 1, 1);
        bodyParts.AddItem(a.RClavicle, "RClavicle", 1, 1);
        bodyParts.AddItem(a.RShoulder, "RShoulder", 1, 1);
        bodyParts.AddItem(a.RForearm, "RForearm", 1, 1);
        bodyParts.AddItem(a.RHand, "RHand", 1, 1);
        
        // These bones are looked up on the character by name through its indexer, in the same way
        // as the named properties above.
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194542155)], ResourceStrings4.GetString(-194537266), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194542122)], ResourceStrings4.GetString(-194537252), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194542583)], ResourceStrings4.GetString(-194532124), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194542548)], ResourceStrings4.GetString(-194537425), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194542515)], ResourceStrings4.GetString(-194537411), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194542496)], ResourceStrings4.GetString(-194537397), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194542461)], ResourceStrings4.GetString(-194537383), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194542428)], ResourceStrings4.GetString(-194537387), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194542393)], ResourceStrings4.GetString(-194537375), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194542342)], ResourceStrings4.GetString(-194537347), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194541797)], ResourceStrings4.GetString(-194537334), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194541762)], ResourceStrings4.GetString(-194537337), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194541743)], ResourceStrings4.GetString(-194537324), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194541710)], ResourceStrings4.GetString(-194537310), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194541675)], ResourceStrings4.GetString(-194537296), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194542080)], ResourceStrings4.GetString(-194536498), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194542046)], ResourceStrings4.GetString(-194536484), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194542010)], ResourceStrings4.GetString(-194532110), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194541958)], ResourceStrings4.GetString(-194536657), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194541924)], ResourceStrings4.GetString(-194536643), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194541904)], ResourceStrings4.GetString(-194536629), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194541868)], ResourceStrings4.GetString(-194536615), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194541834)], ResourceStrings4.GetString(-194536619), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194543318)], ResourceStrings4.GetString(-194536607), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194543282)], ResourceStrings4.GetString(-194536579), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194543264)], ResourceStrings4.GetString(-194536566), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194543228)], ResourceStrings4.GetString(-194536569), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194543176)], ResourceStrings4.GetString(-194536556), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194543142)], ResourceStrings4.GetString(-194536542), 1, 1);
        bodyParts.AddItem(a[ResourceStrings4.GetString(-194543106)], ResourceStrings4.GetString(-194536528), 1, 1);
        return bodyParts;
    }
}
