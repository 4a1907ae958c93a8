namespace Mivavia.Project.BatchEngine.Formats
{
    /// <summary>
    /// Version strings compared exactly against a description's apiVersion to choose the observer
    /// that handles it. The template values mark the tree recorded under "_template".
    /// </summary>
    public class Definition
    {
        /// <summary>
        /// apiVersion: mivavia/kubeops/batchengine/batch/v1
        /// </summary>
        public const string BATCH_V1 = "mivavia/kubeops/batchengine/batch/v1";

        /// <summary>
        /// apiVersion: mivavia/kubeops/batchengine/batch/v2
        /// </summary>
        public const string BATCH_V2 = "mivavia/kubeops/batchengine/batch/v2";

        /// <summary>
        /// apiVersion: mivavia/kubeops/batchengine/plugin/template/v1
        /// </summary>
        public const string Template_V1 = "mivavia/kubeops/batchengine/plugin/template/v1";

        /// <summary>
        /// apiVersion: mivavia/kubeops/batchengine/plugin/template/v2
        /// </summary>
        public const string Template_V2 = "mivavia/kubeops/batchengine/plugin/template/v2";
    }
}
