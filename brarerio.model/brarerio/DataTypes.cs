/*
 * Declares four enums used by the other records: CameraKind, ElementType, LogLevel and MatFamily.
 * Bond writes enum values as their integers, so renumbering a member changes how stored data is
 * read.
 */
using bond = Bond;

namespace brarerio
{
namespace model
{
namespace fea
{

[global::System.CodeDom.Compiler.GeneratedCode("gbc", "0.8.0.0")]
public enum CameraKind
{
    kIsometric = 0,

    kPerspective = 1
}

[global::System.CodeDom.Compiler.GeneratedCode("gbc", "0.8.0.0")]
public enum ElementType
{
    /// <summary>
    /// Values are not consecutive and none is -1 rather than 0, so a default-initialized
    /// ElementType field holds centric; ExtrusionData sets beam explicitly.
    /// </summary>
    none = -1,

    centric = 0,

    excentric = 1,

    truss = 2,

    cable = 4,

    beam = 256,

    column = 512,

    section_derived = 1024,

    section_variable = 4096
}

[global::System.CodeDom.Compiler.GeneratedCode("gbc", "0.8.0.0")]
public enum LogLevel
{
    L_INFO = 0,

    L_WARNING = 1,

    L_ERROR = 2
}

[global::System.CodeDom.Compiler.GeneratedCode("gbc", "0.8.0.0")]
public enum MatFamily
{
    kIndefinite = 0,

    kConcrete = 1,

    kSteel = 2,

    kTimber = 3,

    kBrickwork = 4,

    kFluid = 5
}
} // namespace fea
} // namespace model
} // namespace brarerio
