using SEnvironmentVariables;
using System.Diagnostics.CodeAnalysis;
using System.Web;

namespace SCloudDriveSdk
{
    /// <summary>
    /// CloudDriveのワーキングディレクトリの情報を提供する。
    /// </summary>
    public interface ICloudDrive
    {
        //######################################################################
        /// <summary>
        /// 現在のワーキングディレクトリ。
        /// </summary>
        string CurrentDirectory { get; }
        //######################################################################
        bool ChangeCurrentDirectory(string path);
        //######################################################################
        /// <summary>
        /// ドライブ情報。
        /// </summary>
        SCloudDrive CloudDrive { get; }
        //######################################################################
        /// <summary>
        /// 環境変数群。
        /// </summary>
        SEnvironmentVariables.SEnvironmentVariables EnvironmentVariables { get; }
        //######################################################################
    }
}
