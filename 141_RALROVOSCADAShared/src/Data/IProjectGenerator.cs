using System;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// Produces a project's data files and decides which data points are left out of the saved
    /// project data.
    /// </summary>
    public interface IProjectGenerator
    {

        /// <summary>
        /// Generates the project data.
        /// </summary>
        /// <param name="project">The project to generate data for.</param>
        /// <param name="outputDir">Direcotry where generated data should be stored.</param>
        void GenerateProjectData(Project project, string outputDir);

        /// <summary>
        /// Determines if the specified Datapoint should be exported among other persistent project data.
        /// </summary>
        /// <param name="dataPointId">The unique identifier of the Datapoint.</param>
        /// <returns><c>True</c> if the Datapoint should not be exported; <c>false</c> if the Datapoint should be exported.</returns>
        bool ExcludeDataPointFromSave(Guid dataPointId);
    }
}
