/*
 * Parses a tab-separated text pose file, opened from a fixed path when the object is built. The
 * file has a header (frame rate, gender, joint count, then one bone record per joint), followed by
 * frame records that ReadPoseData reads one at a time. Each line holds a key from ResourceStrings4
 * followed by tab-separated values. A wrong key or field count makes the step return false or null
 * at once. All readers share one StreamReader, so calls must follow file order. Badly formed
 * numbers throw from Convert instead of returning false.
 */
using System;
using System.IO;
using System.Globalization;

using zalleLixMath;
using cytaRia;
using SharpDX;
using evveTix.CharacterAnimation;
using zalleLixSkeletonModels;
using brideRo;

internal sealed class PoseFileReader : IDisposable
{
    float frameRate;
    Gender gender;
    int jointCount;
    /// <summary>
    /// Indexed by the joint ID written in the file, not by the order in which bones were read.
    /// </summary>
    Bone[] poses;
    bool loaded;
    /// <summary>
    /// Both streams are null after Dispose. Every later ReadLine then yields null, which each
    /// parser treats as a mismatch and returns false.
    /// </summary>
    StreamReader reader;
    FileStream fileStream;

    public PoseFileReader()
    {
        // A missing or locked file throws out of the constructor. The header is then parsed at
        // once.
        fileStream = new FileStream( ResourceStrings4.GetString( -194637045 ), FileMode.Open, FileAccess.Read );
        reader = new StreamReader( fileStream );

        // On a bad header, loaded stays false but the file stays open until Dispose. Fields parsed
        // before the failing line keep their values.
        if (ReadHeader())
        {
            loaded = true;
        }
    }

    public float GetFrameRate()
    {
        return frameRate;
    }
    void SetFrameRate(float a)
    {
        frameRate = a;
    }
    public Gender GetGender()
    {
        return gender;
    }
    void SetGender(Gender a)
    {
        gender = a;
    }
    public int GetJointCount()
    {
        return jointCount;
    }
    void SetJointCount(int a)
    {
        jointCount = a;
    }
    public Bone[] GetPoses()
    {
        return poses;
    }
    void SetPoses(Bone[] a)
    {
        poses = a;
    }
    public bool IsLoaded()
    {
        return loaded;
    }
    /// <summary>
    /// Setting the fields to null makes a second Dispose do nothing and makes later reads fail with
    /// false.
    /// </summary>
    public void Dispose()
    {
        reader?.Close();
        reader?.Dispose();
        reader = null;

        fileStream?.Close();
        fileStream?.Dispose();
        fileStream = null;
    }

    /// <summary>
    /// Consumes lines in a fixed order: frame rate, gender, joint count, then the bone section. It
    /// stops at the first line that does not match.
    /// </summary>
    bool ReadHeader()
    {
        // Reads the frame rate
        string[] frameRateValues = reader?.ReadLine()?.Split( '\t' );
        // Needs exactly one tab: a line made of the key, a tab and 29.97 gives a frameRate of
        // 29.97f.
        if (frameRateValues != null && frameRateValues.Length == 2 && frameRateValues[0] == ResourceStrings4.GetString( -194637039 ) && frameRateValues[1] != null)
        {
            SetFrameRate( (float)Convert.ToDouble( frameRateValues[1], CultureInfo.InvariantCulture ) );
        }
        else { return false; }

        // Reads Subject's Gender from Clip File
        string[] genderValues = reader?.ReadLine()?.Split( '\t' );
        if (genderValues != null && genderValues.Length == 2 && genderValues[0] == ResourceStrings4.GetString( -194637017 ) && genderValues[1] != null)
        {
            // Any gender text other than the two recognised values fails the whole header.
            if (genderValues[1] == ResourceStrings4.GetString( -194537165 ))
            {
                SetGender( Gender.Male );
            }
            else if (genderValues[1] == ResourceStrings4.GetString( -194537138 ))
            {
                SetGender( Gender.Female );
            }
            else { return false; }
        }
        else { return false; }

        // Gets the Total Joint Count
        int? jointCountValue = ReadInt( key: ResourceStrings4.GetString( -194636979 ) );
        if (jointCountValue != null)
            SetJointCount( jointCountValue.Value );
        else
            return false;

        // Reads all joints
        return ReadBones();
    }

    /// <summary>
    /// Each bone takes six lines: ID, position, parent/child, then the rest, bone and local
    /// matrices. A negative joint count makes the array allocation throw OverflowException.
    /// </summary>
    bool ReadBones()
    {
        SetPoses( new Bone[GetJointCount()] );

        // A marker line must come between the header and the first bone.
        if (reader?.ReadLine() != ResourceStrings4.GetString( -194517777 ))
            return false;

        for (int i = 0; i < GetJointCount(); i += 1)
        {
            // Gets Joint ID from Saved Notation
            int? jointID = ReadInt( key: ResourceStrings4.GetString( -194550317 ) );
            // Only IDs in [0, jointCount) are accepted: with 20 joints, ID 20 fails and ID 19 is
            // the last slot.
            if (jointID.HasValue && jointID < 0)
            {
                return false;
            }
            else if (jointID.HasValue && jointID >= GetJointCount())
            {
                return false;
            }
            else if (jointID.HasValue == false)
            {
                return false;
            }

            Bone joint = new Bone();
            Vector3 r1 = Vector3.Zero;

            // Gets the Position of the joint from Saved Notation
            string[] positionValues = reader?.ReadLine()?.Split( '\t' );
            // The key plus exactly three numbers, so four fields in all.
            if (positionValues != null && positionValues.Length == 4 && positionValues[0] == ResourceStrings4.GetString( -194541402 ))
            {
                int z = 1;
                // X Position
                r1.X = (float)Convert.ToDouble( positionValues[z++], CultureInfo.InvariantCulture );
                // Y Position
                r1.Y = (float)Convert.ToDouble( positionValues[z++], CultureInfo.InvariantCulture );
                // Z Position
                r1.Z = (float)Convert.ToDouble( positionValues[z++], CultureInfo.InvariantCulture );

                joint.Position = r1;
            }
            else
            {
                return false;
            }

            // Gets Parentage from Notation
            string[] parentInfo = reader?.ReadLine()?.Split( '\t' );
            // Parent and child indices are stored as read, not checked against jointCount, and
            // Convert.ToInt32 here uses the current culture.
            if (parentInfo != null && parentInfo.Length == 3 && parentInfo[0] == ResourceStrings4.GetString( -194636961 ))
            {
                joint.SetParentIndex( Convert.ToInt32( parentInfo[1] ) );
                joint.SetChildIndex( Convert.ToInt32( parentInfo[2] ) );
            }
            else
            {
                return false;
            }

            // All three matrices must follow in this order, each under its own key, or the bone
            // list fails.
            Matrix? restMatrix = ReadMatrix( ResourceStrings4.GetString( -194574794 ) );
            if (restMatrix != null)
                joint.SetRestMatrix( restMatrix.Value );
            else
                return false;

            Matrix? boneMatrix = ReadMatrix( ResourceStrings4.GetString( -194636960 ) );
            if (boneMatrix != null)
                joint.SetBoneMatrix( boneMatrix.Value );
            else
                return false;

            Matrix? localMatrix = ReadMatrix( ResourceStrings4.GetString( -194636933 ) );
            if (localMatrix != null)
                joint.SetLocalMatrix( localMatrix.Value );
            else
                return false;

            // Bones are placed by ID, so the file may list them in any order. A repeated ID
            // overwrites the earlier bone, and any slot never named keeps a default Bone.
            GetPoses()[jointID.Value] = joint;
        }
        return true;
    }

    /// <summary>
    /// Expects the given key followed by 16 values in row order M11 to M44, so 17 fields. Returns
    /// null on any mismatch without undoing the consumed line.
    /// </summary>
    Matrix? ReadMatrix(string a)
    {
        Matrix r1 = default;
        string[] matrixValues = reader?.ReadLine()?.Split( '\t' );
        if (matrixValues != null && matrixValues.Length == 17 && matrixValues[0] == a)
        {
            int z = 1;
            r1.M11 = (float)Convert.ToDouble( matrixValues[z++], CultureInfo.InvariantCulture );
            r1.M12 = (float)Convert.ToDouble( matrixValues[z++], CultureInfo.InvariantCulture );
            r1.M13 = (float)Convert.ToDouble( matrixValues[z++], CultureInfo.InvariantCulture );
            r1.M14 = (float)Convert.ToDouble( matrixValues[z++], CultureInfo.InvariantCulture );

            r1.M21 = (float)Convert.ToDouble( matrixValues[z++], CultureInfo.InvariantCulture );
            r1.M22 = (float)Convert.ToDouble( matrixValues[z++], CultureInfo.InvariantCulture );
            r1.M23 = (float)Convert.ToDouble( matrixValues[z++], CultureInfo.InvariantCulture );
            r1.M24 = (float)Convert.ToDouble( matrixValues[z++], CultureInfo.InvariantCulture );

            r1.M31 = (float)Convert.ToDouble( matrixValues[z++], CultureInfo.InvariantCulture );
            r1.M32 = (float)Convert.ToDouble( matrixValues[z++], CultureInfo.InvariantCulture );
            r1.M33 = (float)Convert.ToDouble( matrixValues[z++], CultureInfo.InvariantCulture );
            r1.M34 = (float)Convert.ToDouble( matrixValues[z++], CultureInfo.InvariantCulture );

            r1.M41 = (float)Convert.ToDouble( matrixValues[z++], CultureInfo.InvariantCulture );
            r1.M42 = (float)Convert.ToDouble( matrixValues[z++], CultureInfo.InvariantCulture );
            r1.M43 = (float)Convert.ToDouble( matrixValues[z++], CultureInfo.InvariantCulture );
            r1.M44 = (float)Convert.ToDouble( matrixValues[z++], CultureInfo.InvariantCulture );
            return r1;
        }
        return default( Matrix? );
    }

    /// <summary>
    /// Reads one frame record: the frame index, a 2D marker with one 2D entry per header joint, a
    /// raw 3D marker with one 3D entry per header joint, a 3D marker with one entry, and a skeletal
    /// marker with one entry. All outputs start null, so after a false return the sections parsed
    /// before the failure stay filled and later ones stay null. At end of file ReadInt gets no line
    /// and this returns false.
    /// </summary>
    public bool ReadPoseData(out int? frameIndex, out PoseData2[] pose2dData,
        out PoseData3[] rawPoseData, out PoseData3 pose3dData, out Pose3D skeletalPoseData)
    {
        pose2dData = null;
        rawPoseData = null;
        pose3dData = null;
        skeletalPoseData = null;
        frameIndex = null;

        // Gets Frame Index from Notation
        int? frameNum = ReadInt( key: ResourceStrings4.GetString( -194636916 ) );
        if (frameNum.HasValue)
            frameIndex = frameNum.Value;
        else
            return false;

        // Gets 2D Pose Data
        if (reader?.ReadLine() == ResourceStrings4.GetString( -194636899 ))
            pose2dData = new PoseData2[GetJointCount()];
        else
            return false;

        // The array length comes from the header's joint count. The joints inside each entry come
        // from the pose model, so the two counts are separate.
        for (int joints = 0; joints < GetJointCount(); joints += 1)
        {
            PoseData2 data2D;
            if (ReadPose2D( out data2D ))
                pose2dData[joints] = data2D;
            else
                return false;
        }


        // Gets Raw 3D Pose Data
        if (reader?.ReadLine() == ResourceStrings4.GetString( -194636886 ))
            rawPoseData = new PoseData3[GetJointCount()];
        else
            return false;

        // An entry may be a placeholder line, which leaves a null element in the array but does
        // not fail the frame.
        for (int joints = 0; joints < GetJointCount(); joints += 1)
        {
            PoseData3 rawData;
            if (ReadPose3D( out rawData ))
                rawPoseData[joints] = rawData;
            else
                return false;
        }


        // Gets 3D Pose Data
        if (reader?.ReadLine() == ResourceStrings4.GetString( -194636889 ))
        {
            PoseData3 pose3d;
            if (ReadPose3D( out pose3d ))
                pose3dData = pose3d;
            else
                return false;
        }
        else
            return false;

        // Gets Skeletal Pose Data
        if (reader?.ReadLine() == ResourceStrings4.GetString( -194636855 ))
        {
            Pose3D skeletalPose;
            if (ReadSkeletalPose( out skeletalPose ))
                skeletalPoseData = skeletalPose;
            else
                return false;
        }
        else
            return false;
        return true;
    }
    /// <summary>
    /// Convert.ToInt32 throws on text that is not a number instead of returning null. Null comes
    /// only from a wrong key or a line that does not hold exactly two fields.
    /// </summary>
    int? ReadInt(string key)
    {
        string[] frameInfo = reader?.ReadLine()?.Split( '\t' );

        if (frameInfo != null && frameInfo.Length == 2 && frameInfo[0] == key && frameInfo[1] != null)
            return new int?( Convert.ToInt32( frameInfo[1] ) );
        else
            return new int?();
    }

    /// <summary>
    /// A line equal to the placeholder key means no data for this entry: it returns true with a
    /// null output. Otherwise it reads two lines, one with a confidence per model joint and one
    /// with x,y pixel pairs.
    /// </summary>
    bool ReadPose2D(out PoseData2 pose2dData)
    {
        pose2dData = null;

        string[] jointScores;
        string fileInfo = reader?.ReadLine();
        if (fileInfo == ResourceStrings4.GetString( -194636840 ))
            return true;
        else
            jointScores = fileInfo?.Split( '\t' );

        // Gets Joint Scoring Values
        if (jointScores != null && jointScores[0] == ResourceStrings4.GetString( -194636844 ) && jointScores.Length == PoseModels.BodyNvar34.JointCount + 1 )
            pose2dData = new PoseData2( PoseModels.BodyNvar34 );
        else
            return false;

        for (int i = 0; i < pose2dData.Model.JointCount; i += 1)
        {
            pose2dData.JointConfidences[i] = (float)Convert.ToDouble( jointScores[i + 1], CultureInfo.InvariantCulture );
        }

        // Gets the Position of Each Joint in both x and y axis
        fileInfo = reader?.ReadLine();
        jointScores = fileInfo?.Split( '\t' );
        // The position line has 2n+1 fields. Joint i's x is field 2i+1 and its y is field 2i+2, so
        // joint 3 reads fields 7 and 8.
        if (jointScores != null && jointScores[0] == ResourceStrings4.GetString( -194636817 ) && jointScores.Length == (PoseModels.BodyNvar34.JointCount * 2) + 1)
        {
            int valueCount = 1;
            for (int i = 0; i < pose2dData.Model.JointCount; i += 1)
            {
                pose2dData.JointPositionsPx[i].X = (float)Convert.ToDouble( jointScores[valueCount++], CultureInfo.InvariantCulture );
                pose2dData.JointPositionsPx[i].Y = (float)Convert.ToDouble( jointScores[valueCount++], CultureInfo.InvariantCulture );
            }
        }
        else
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Same layout as ReadPose2D, with the same placeholder and confidence key, but the position
    /// line uses its own key and three values per joint.
    /// </summary>
    bool ReadPose3D(out PoseData3 raw3dData)
    {
        raw3dData = null;

        string[] jointScores;
        string fileInfo = reader?.ReadLine();
        if (fileInfo == ResourceStrings4.GetString( -194636840 ))
            return true;
        else
            jointScores = fileInfo?.Split( '\t' );
        
        if (jointScores != null && jointScores[0] == ResourceStrings4.GetString( -194636844 ) && jointScores.Length == PoseModels.BodyNvar34.JointCount + 1)
            raw3dData = new PoseData3( PoseModels.BodyNvar34 );
        else
            return false;

        for (int i = 0; i < raw3dData.Model.JointCount; i += 1)
        {
            raw3dData.JointConfidences[i] = (float)Convert.ToDouble( jointScores[i + 1], CultureInfo.InvariantCulture );
        }

        fileInfo = reader?.ReadLine();
        jointScores = fileInfo?.Split( '\t' );
        // The position line has 3n+1 fields. Joint i's x, y and z are fields 3i+1 to 3i+3, so
        // joint 2 reads fields 7, 8 and 9.
        if (jointScores != null && jointScores[0] == ResourceStrings4.GetString( -194636816 ) && jointScores.Length == (PoseModels.BodyNvar34.JointCount * 3) + 1)
        {
            int valueCount = 1;
            for (int i = 0; i < raw3dData.Model.JointCount; i += 1)
            {
                raw3dData.JointPositionsM[i].X = (float)Convert.ToDouble( jointScores[valueCount++], CultureInfo.InvariantCulture );
                raw3dData.JointPositionsM[i].Y = (float)Convert.ToDouble( jointScores[valueCount++], CultureInfo.InvariantCulture );
                raw3dData.JointPositionsM[i].Z = (float)Convert.ToDouble( jointScores[valueCount++], CultureInfo.InvariantCulture );
            }
        }
        else
        {
            return false;
        }
        return true;
    }

    // Gets Skeletal Pose data
    bool ReadSkeletalPose(out Pose3D skeletalPoseValues)
    {
        skeletalPoseValues = null;

        int valueCount;
        string[] skeletalPositionValues;
        int model;

        string fileInfo = reader?.ReadLine();
        if (fileInfo == ResourceStrings4.GetString( -194636840 ))
            return true;
        else
            skeletalPositionValues = fileInfo?.Split( '\t' );

        // Gets  Root Joint Translation
        if (skeletalPositionValues != null && skeletalPositionValues[0] == ResourceStrings4.GetString( -194637311 ) && skeletalPositionValues.Length == 4)
        {
            // The joint count comes from the MocapCharacter model, not the header, so the rotation
            // line must match that model.
            model = PoseModels.MocapCharacter.JointCount;
            skeletalPoseValues = new Pose3D( model );

            valueCount = 1;

            // Root Joint Translation in 3D Space
            skeletalPoseValues.Translation.X = (float)Convert.ToDouble( skeletalPositionValues[valueCount++], CultureInfo.InvariantCulture );
            skeletalPoseValues.Translation.Y = (float)Convert.ToDouble( skeletalPositionValues[valueCount++], CultureInfo.InvariantCulture );
            skeletalPoseValues.Translation.Z = (float)Convert.ToDouble( skeletalPositionValues[valueCount++], CultureInfo.InvariantCulture );
        }
        else
            return false;

        // Gets rotation per joint
        fileInfo = reader?.ReadLine();
        skeletalPositionValues = fileInfo?.Split( '\t' );
        // For m model joints the line has 4m+1 fields. Joint i's X, Y, Z and W are fields 4i+1 to
        // 4i+4, so joint 2 reads fields 9 to 12.
        if (skeletalPositionValues != null && skeletalPositionValues[0] == ResourceStrings4.GetString( -194637293 ) && skeletalPositionValues.Length == (model * 4) + 1)
        {
            valueCount = 1;

            for (int i = 0; i < model; i += 1)
            {
                skeletalPoseValues.Rotations[i].X = (float)Convert.ToDouble( skeletalPositionValues[valueCount++], CultureInfo.InvariantCulture );
                skeletalPoseValues.Rotations[i].Y = (float)Convert.ToDouble( skeletalPositionValues[valueCount++], CultureInfo.InvariantCulture );
                skeletalPoseValues.Rotations[i].Z = (float)Convert.ToDouble( skeletalPositionValues[valueCount++], CultureInfo.InvariantCulture );
                skeletalPoseValues.Rotations[i].W = (float)Convert.ToDouble( skeletalPositionValues[valueCount++], CultureInfo.InvariantCulture );
            }
        }
        else
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Bone is a struct, so ReadBones fills a local copy and stores it in the array at the end.
    /// Setters called on an element copied out of GetPoses do not change the stored bone.
    /// </summary>
    public struct Bone
    {
        Vector3 position;
        Matrix restMatrix;
        int parentIndex;
        int childIndex;
        Matrix boneMatrix;
        Matrix localMatrix;

        public Vector3 Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
            }
        }
        public Matrix GetRestMatrix()
        {
            return restMatrix;
        }
        public void SetRestMatrix(Matrix a)
        {
            restMatrix = a;
        }
        public int GetParentIndex()
        {
            return parentIndex;
        }
        public void SetParentIndex(int a)
        {
            parentIndex = a;
        }
        public int GetChildIndex()
        {
            return childIndex;
        }
        public void SetChildIndex(int a)
        {
            childIndex = a;
        }
        public Matrix GetBoneMatrix()
        {
            return boneMatrix;
        }
        public void SetBoneMatrix(Matrix a)
        {
            boneMatrix = a;
        }
        public Matrix GetLocalMatrix()
        {
            return localMatrix;
        }
        public void SetLocalMatrix(Matrix a)
        {
            localMatrix = a;
        }
    }
}
