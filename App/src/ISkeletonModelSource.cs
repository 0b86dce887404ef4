/*
 * Provides a SkeletonModel with two integer limits: maximum data size and height.
 */
using zalleLixSkeletonModels;

internal interface ISkeletonModelSource
{
    SkeletonModel GetSkeletonModel();
    int GetMaxDataSize();
    int GetHeight();
}
