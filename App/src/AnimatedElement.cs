/*
 * Gives a scene element a position, a scale clamped to the range 0 to 1, and an attachment to a
 * Bone. Attach runs a fixed sequence: store the node, clear the attached flag, run the subclass's
 * Validate, run the subclass's OnAttach, then set the flag. The nested Joint type wraps a Bone
 * with an anchor, an aim axis and its own rotation. Its Aim methods turn either the bone or a run
 * of joints toward a target, blended by a weight. The static helpers check joint arrays for a
 * shared node or a parent chain.
 */
using System;
using System.Numerics;

internal abstract class AnimatedElement
{
    string name;

    public Vector3 Position;

    public float Scale = 1.0f;
    public abstract bool Validate( ref string error );

    abstract protected void OnAttach();

    public abstract void Update();

    public string Name
    {
        get { return name; }
        set { name = value; }
    }

    /// <summary>
    /// Convenience overload for callers that only need the result; the error text from the abstract
    /// overload is thrown away.
    /// </summary>
    public bool Validate()
    {
        string error = string.Empty;
        return Validate( ref error );
    }

    /// <summary>
    /// A null node throws before any state changes, so an element that was attached before stays
    /// attached.
    /// </summary>
    public void Attach( Bone node )
    {
        if( node == null )
            throw new ArgumentException( ResourceStrings4.GetString( -194566864 ) );
        // The node is stored before validation, so the subclass's Validate and OnAttach can read
        // attachedNode. If validation fails, the new node stays stored and IsAttached returns
        // false.
        attachedNode = node;

        // The flag is cleared first, so that during validation and OnAttach the element reports
        // itself as not attached, even when it is being re-attached.
        SetAttached( false );

        string error = string.Empty;
        if( !Validate( ref error ) )
            throw new ArgumentException( error );

        OnAttach();

        SetAttached( true );
        // Only cleared after OnAttach returns, so OnAttach can use isFirstAttach to tell the first
        // successful attach from later ones.
        isFirstAttach = false;
    }

    bool isAttached;
    protected bool isFirstAttach = true;

    public virtual Vector3 GetPosition()
    {
        return Position;
    }

    public void SetPosition( Vector3 position )
    {
        Position = position;
    }

    public double GetScale()
    {
        return Scale;
    }

    public void SetScale( float scale )
    {
        // Values outside the range are pinned rather than rejected, for example 1.5 becomes 1.0
        // and -0.2 becomes 0.0. The public Scale field is not clamped when written directly.
        Scale = VectorExtensions2.Clamp( scale, 0.0f, 1.0f );
    }

    public Bone GetAttachedNode()
    {
        return attachedNode;
    }

    public bool IsAttached()
    {
        return isAttached;
    }

    private void SetAttached( bool attached )
    {
        isAttached = attached;
    }

    protected Bone attachedNode;

    protected void Report( string message )
    {
    }

    /// <summary>
    /// Compares every ordered pair of distinct indices and returns the first node that two joints
    /// share. It returns null when no node repeats or when there are fewer than two joints.
    /// </summary>
    public static Bone FindSharedNode( Joint[] joints )
    {
        for( int i = 0; i < joints.Length; i++ )
            for( int j = 0; j < joints.Length; j++ )
                if( i != j )
                    if( joints[i].GetNode() == joints[j].GetNode() )
                        return joints[i].GetNode();

        return null;
    }

    /// <summary>
    /// Each joint's node must be the Parent of the next joint's node, in array order. An empty or
    /// single-joint array counts as a chain.
    /// </summary>
    public static bool IsChain( Joint[] joints )
    {
        for( int s = 1; s < joints.Length; s++ )
            if( joints[s].GetNode().Parent != joints[s - 1].GetNode() )
                return false;

        return true;
    }

    public class Joint
    {
        Bone bone;
        public Vector3 Anchor;
        Quaternion rotation = Quaternion.Identity;
        public float Weight;
        public float Stiffness;
        /// <summary>
        /// Local pointing direction of the joint, rotated by the current rotation to get the world
        /// direction that Aim turns toward the target.
        /// </summary>
        public Vector3 Axis = -Vector3.UnitX;

        public Joint( Bone node )
        {
            SetNode( node );
        }

        public Bone GetNode()
        {
            return bone;
        }

        void SetNode( Bone node )
        {
            bone = node;
        }

        public Quaternion GetRotation()
        {
            return rotation;
        }

        public void SetRotation( Quaternion value )
        {
            rotation = value.W >= 0.0f ? value : -value; // q and -q describe the same rotation, keep W non-negative
        }

        public RotationTransform GetBone()
        {
            return GetNode().GetTransform();
        }

        /// <summary>
        /// Works on the bone itself, not on the joint's stored rotation. A weight of 0 or below
        /// does nothing, and 1 or above applies the full turn. Values in between scale the turn, so
        /// a weight of 0.5 applies about half of it.
        /// </summary>
        public void Aim( Vector3 target, float weight )
        {
            if( weight <= 0.0f )
                return;

            // Turns the bone's current aim direction onto the vector from the bone's position to
            // the target.
            var delta = VectorExtensions2.FromToRotation( VectorExtensions2.Rotate( GetNode().GetRotation(), Axis ), target - GetNode().Position );
            if( weight >= 1.0f )
                GetNode().SetRotation( delta * GetNode().GetRotation() );
            else
                GetNode().SetRotation( Quaternion.Lerp( Quaternion.Identity, delta, weight ) * GetNode().GetRotation() );
        }

        /// <summary>
        /// Unlike Aim, this uses the joint's own stored rotation and Anchor, not the bone. It
        /// computes one delta from the start joint and pre-multiplies that same delta into every
        /// joint from start to the end of the array, so the whole tail turns rigidly.
        /// </summary>
        public static void AimChain( Joint[] joints, int start, Vector3 target, float weight )
        {
            if( weight <= 0.0f )
                return;

            var delta = VectorExtensions2.FromToRotation( VectorExtensions2.Rotate( joints[start].GetRotation(), joints[start].Axis ), target - joints[start].Anchor );

            if( weight >= 1.0f )
            {
                for( int i = start; i < joints.Length; i++ )
                    joints[i].SetRotation( delta * joints[i].GetRotation() );
            }
            else
            {
                for( int i = start; i < joints.Length; i++ )
                    joints[i].SetRotation( Quaternion.Lerp( Quaternion.Identity, delta, weight ) * joints[i].GetRotation() );
            }
        }
    }
}
