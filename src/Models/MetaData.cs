using Installer.Models.Responses;

namespace Installer.Models;
/// <summary>
/// What the update service says of the product, version and channel being installed.
/// </summary>
internal record MetaData(ProductResponse Product, ProductVersionResponse Version, ChannelResponse Channel);

/// <summary>
/// The step an install or update is at, and how far it is in percent.
/// </summary>
internal record ProgressData(string Step, int Percent);
