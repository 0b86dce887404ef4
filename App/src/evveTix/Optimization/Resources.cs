// Stand-in for the string resources of DoubleVector, which this source does not hold. Like
// ResourceStrings4 it holds no text: each string comes back as its own resource name.
namespace evveTix.Optimization
{
	internal static class Resources {
		internal static string ERROR_InvalidIndex => nameof( ERROR_InvalidIndex );
		internal static string ERROR_InvalidRange => nameof( ERROR_InvalidRange );
		internal static string ERROR_LengthMustBePositive => nameof( ERROR_LengthMustBePositive );
		internal static string PARAM_Items => nameof( PARAM_Items );
		internal static string PARAM_Length => nameof( PARAM_Length );
		internal static string PARAM_Vec => nameof( PARAM_Vec );
		internal static string TEXT_VectorOf => nameof( TEXT_VectorOf );
	}
}
