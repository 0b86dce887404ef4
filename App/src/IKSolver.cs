/*
 * Holds a nested two-bone chain that caches the length and squared length of a bone's offset and
 * of its first child's offset. It also keeps their sum as the chain's reach. Solve measures the
 * distance from the parent's translation in matrices to the goal and returns early when the goal
 * is out of reach. Otherwise it derives the joint angle from the three lengths by the law of
 * cosines.
 */
using System;
using evveTix.CharacterAnimation;
using SharpDX;

internal sealed class IKSolver
{
    private sealed class TwoBoneChain
    {
        private Bone3D bone;

        private float upperLength;

        private float upperLengthSquared;

        private float lowerLength;

        private float lowerLengthSquared;

        private float reach;

        private Matrix[] matrices;

        public TwoBoneChain(Bone3D budBone)
        {
            this.bone = budBone;

            var budLength = budBone.Offset.Length();
            this.upperLength = budLength;

            var budLengthSquared = budBone.Offset.LengthSquared();
            this.upperLengthSquared = budLengthSquared;

            // Only Children[0] is read, so the constructor assumes the bone has at least one
            // child.
            var budLengthKid = budBone.Children[0].Offset.Length();
            this.lowerLength = budLengthKid;

            var budLengthKidSquared = budBone.Children[0].Offset.LengthSquared();
            this.lowerLengthSquared = budLengthKidSquared;

            // With offsets of length 3 and 4 the reach is 7, so any goal 7 or more away is left
            // unsolved.
            this.reach = this.upperLength + this.lowerLength;
        }

        /// <summary>
        /// Solves the inverse kinematics.
        /// </summary>
        /// <param name="budGoal">The position of the goal.</param>
        /// <param name="budWeight">The weight.</param>
        private void Solve(Vector3 budGoal, float budWeight)
        {
            Vector3 budBeginning = this.matrices[this.bone.Parent.GetDepth()].TranslationVector;
            Vector3 budTarget = budGoal - budBeginning;
            float budInverseLength = budTarget.LengthSquared();
            float budLength = (float)Math.Sqrt(budInverseLength);

            // do not solve:
            if (budLength >= this.reach)
            {
                return;
            }

            // budInverseLength holds the squared distance, so this is cos = (a² + b² − d²) /
            // (2ab). With a = 3, b = 4 and d = 5 the ratio is 0 and the angle is 90°. When d is
            // below |a − b| the ratio exceeds 1 and Math.Acos returns NaN.
            float budAngle = (float)Math.Acos((this.lowerLengthSquared + this.upperLengthSquared - budInverseLength) / (2 * this.lowerLength * this.upperLength));
            Math.Asin(Math.Sin(budAngle) * this.lowerLength / budLength);
        }
    }
}
