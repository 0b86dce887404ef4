/*
 * Writes a pose sequence and its skeleton as a Valve DMX text file. Initialize builds the model
 * tree and export tags, then recursively mirrors the skeleton as DmeDag nodes, filling two
 * parallel lists. It adds one rotation channel per node, one translation channel and, when extra
 * points exist and the root differs from the end effector, a second translation channel. The
 * finished model is then handed to a DmxTextWriter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SharpDX;
using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.ImportExport.ValveDMX.Model;


internal sealed class FrameExporter : ResourceDescriptorBase
{
    /// <summary>
    /// Filled together with dagList by CreateSkeletonTree, so an index refers to the same joint in
    /// both lists.
    /// </summary>
    List< SkeletonJoint > dmeDagsBoneHeads;
    List< DmeDag > dagList;

    /// <inheritdoc />
    public override void Initialize( String animationFilePath, PlaybackState animPackage )
    {
        DmeModelRoot valveDmxFile;
        DmeChannelsClip dmeClip;

        Skeleton skel = animPackage.GetSession ();
        // Frame count and interval drive every time value below; frame k is stamped at k times the
        // interval.
        int numFrames = animPackage.GetPoses ().Count;
        
        TimeSpan frameDuration = animPackage.GetFrameInterval ();

        valveDmxFile = new DmeModelRoot ();

        valveDmxFile.exportTags.frameCount = numFrames;
        // For 30 frames at a 1/30 s interval, this gives frameRange "0 30 1", and the next line
        // gives a timeRange whose end is 1 second.
        valveDmxFile.exportTags.frameRange = "0 " + numFrames.ToString() + " 1";
        valveDmxFile.exportTags.timeRange = "0 " + TimeSpan.FromTicks(numFrames * frameDuration.Ticks).TotalSeconds.ToString();

        valveDmxFile.skeleton.name = skel.Label;
        valveDmxFile.skeleton.transform = new DmeTransform ();

        valveDmxFile.skeleton.children = new DmeDag[1];

        // Both lists are recreated here, so each Initialize call starts from an empty node index.
        dmeDagsBoneHeads = new List< SkeletonJoint >();
        dagList = new List< DmeDag >();

        // The tree has a single root child, and the recursion registers every joint before any
        // channel is built, because channels look up nodes by index.
        valveDmxFile.skeleton.children[0] = CreateSkeletonTree( skel.RootBone );

        valveDmxFile.animationList = new DmeAnimationList ();
        valveDmxFile.animationList.name = Path.GetFileNameWithoutExtension( animationFilePath );
        valveDmxFile.animationList.animations = new DmeChannelsClip[1];

            dmeClip = new DmeChannelsClip (); valveDmxFile.animationList.animations[ 0 ] = dmeClip;

            dmeClip.name = valveDmxFile.animationList.name;
            dmeClip.timeFrame = new DmeTimeFrame ();
            dmeClip.timeFrame.duration = TimeSpan.FromTicks( frameDuration.Ticks * numFrames );
            // A 1/30 s interval yields a rate of 30, which is also written to the tags with a "
            // Hz" suffix.
            dmeClip.frameRate = ( float )( 1d / frameDuration.TotalSeconds );

            valveDmxFile.exportTags.frameRate = dmeClip.frameRate.ToString() + " Hz";

        bool animateRootTranslation = animPackage.GetPoints () != null && !ReferenceEquals( skel.RootBone, skel.EndEffector );

        // Room for one rotation channel per node, plus one or two translation channels depending
        // on animateRootTranslation.
        dmeClip.channels = new DmeChannel[ dmeDagsBoneHeads.Count + ( animateRootTranslation ? 2 : 1 ) ];

        for ( int boneIndex = 0; boneIndex < dmeDagsBoneHeads.Count; boneIndex++ )
        {
            dmeClip.channels[ boneIndex ] = AddRotationChannel( boneIndex, skel, animPackage.GetPoses(), frameDuration );
        }

        // The end effector's depth is passed as the node index for the pose translation channel.
        dmeClip.channels[ dmeDagsBoneHeads.Count ] = AddTranslationChannel( skel.EndEffector.GetDepth(), skel, animPackage.GetPoses().Count, 
            ( int frameIndex ) => animPackage.GetPoses()[ frameIndex ].Translation, frameDuration );

        if ( animateRootTranslation )
        {
            // The root translation comes from the points list and uses its own count, which may
            // differ from the pose count.
            dmeClip.channels[ dmeDagsBoneHeads.Count + 1 ] = AddTranslationChannel( skel.RootBone.GetDepth(), skel, animPackage.GetPoints().Count,
                ( int frameIndex ) => animPackage.GetPoints()[ frameIndex ], frameDuration );
        }

        // The writer is disposed by the using block once the whole model has been visited.
        using ( ExportVisitorBase valveDmxFileWriter = new DmxTextWriter ( animationFilePath ) )
        {
            valveDmxFileWriter.VisitElement( valveDmxFile );
        }
    }

    /// <summary>
    /// Visits joints depth-first, parent before children, so a node's list index is its preorder
    /// position. The rest position is scaled by the same factor as animated translations, and the
    /// rest orientation is read from the reference pose at the joint's depth.
    /// </summary>
    DmeDag CreateSkeletonTree( SkeletonJoint boneHead )
    {
        DmeDag dmeDag = new DmeDag();
        dmeDagsBoneHeads.Add( boneHead );
        dagList.Add( dmeDag );

        dmeDag.name = boneHead.Name;

        dmeDag.transform = new DmeTransform();
        dmeDag.transform.name = boneHead.Name;

        dmeDag.transform.position = boneHead.LocalTranslation * GetScaleFactor ();

        dmeDag.transform.orientation = boneHead.Character.RefPose.Rotations[ boneHead.GetDepth() ];

        dmeDag.children = new DmeDag[boneHead.Children.Count];

        for (int childIndex = 0; childIndex < boneHead.Children.Count; childIndex++)
        {
            dmeDag.children[childIndex] = CreateSkeletonTree(boneHead.Children[childIndex]);
        }

        return dmeDag;
    }
    
    DmeChannel AddRotationChannel( int dmeDagIndex, Skeleton skel, IReadOnlyList< Pose3D > posesList, TimeSpan frameDuration )
    {
        // The joint's depth selects both the bone name and the rotation read from each pose.
        int boneIndex = dmeDagsBoneHeads[ dmeDagIndex ].GetDepth();

        DmeChannel dmeChannel = new DmeChannel();
        dmeChannel.name = skel.Bones[ boneIndex ].Name + " rotation";
        dmeChannel.mode = 3;

        dmeChannel.toElement = dagList[ dmeDagIndex ].transform;
        dmeChannel.toAttribute = "orientation";

        DmeQuaternionLog dmeQuaternionLog = new DmeQuaternionLog();
        dmeChannel.log = dmeQuaternionLog;

        dmeQuaternionLog.layers = new DmeQuaternionLogLayer[1];

        DmeQuaternionLogLayer dmeQuaternionLogLayer = new DmeQuaternionLogLayer();

        dmeQuaternionLog.layers[0] = dmeQuaternionLogLayer;

        dmeQuaternionLogLayer.times = new TimeSpan[posesList.Count];
        // Curve types are left empty; only times and values are filled per frame.
        dmeQuaternionLogLayer.curvetypes = new int[0];
        dmeQuaternionLogLayer.values = new Quaternion[posesList.Count];

        for ( int frameIndex = 0; frameIndex < posesList.Count; frameIndex++ )
        {
            dmeQuaternionLogLayer.times[ frameIndex ] = TimeSpan.FromTicks( frameDuration.Ticks * frameIndex );
            dmeQuaternionLogLayer.values[ frameIndex ] = posesList[ frameIndex ].Rotations[ boneIndex ];
        }

        return dmeChannel;
    }

    /// <summary>
    /// Like AddRotationChannel, but values come from translationGetter and are scaled by
    /// GetScaleFactor to match the rest positions written in CreateSkeletonTree.
    /// </summary>
    DmeChannel AddTranslationChannel( int dmeDagIndex, Skeleton skel, int numFrames, Func< int, Vector3 > translationGetter, TimeSpan frameDuration )
    {
        int boneIndex = dmeDagsBoneHeads[ dmeDagIndex ].GetDepth();

        DmeChannel dmeChannel = new DmeChannel();
        dmeChannel.name = skel.Bones[ boneIndex ].Name + " position";
        dmeChannel.mode = 3;

        dmeChannel.toElement = dagList[ dmeDagIndex ].transform;
        dmeChannel.toAttribute = "position";

		DmeVector3Log dmeVector3Log = new DmeVector3Log();
        dmeChannel.log = dmeVector3Log;

        dmeVector3Log.layers = new DmeVector3LogLayer[1];

		DmeVector3LogLayer dmeVector3LogLayer = new DmeVector3LogLayer();

        dmeVector3Log.layers[0] = dmeVector3LogLayer;

        dmeVector3LogLayer.times = new TimeSpan[numFrames];
        dmeVector3LogLayer.curvetypes = new int[0];
        dmeVector3LogLayer.values = new Vector3[numFrames];

        for (int frameIndex = 0; frameIndex < numFrames; frameIndex++)
        {
            dmeVector3LogLayer.times[frameIndex] = TimeSpan.FromTicks(frameDuration.Ticks * frameIndex);
            dmeVector3LogLayer.values[frameIndex] = translationGetter( frameIndex ) * GetScaleFactor ();
        }

        return dmeChannel;
    }
}
