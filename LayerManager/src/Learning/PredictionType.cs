/*
 * Internal choice of prediction task: classification, regression or default.
 */
namespace LayerManager.Learning
{
    internal enum PredictionType
    {
        MultiClassification,
        BinaryClassification,
        LinearRegression,
        Default
    }
}
