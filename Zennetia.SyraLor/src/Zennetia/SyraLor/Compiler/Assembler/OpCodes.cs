/*
 * Lists the instruction codes of an assembler, plus two small option enums, RenderOptions and
 * RenderType. No member of OpCodes gives an explicit value, so each takes its position counted
 * from zero: nop is 0, nop1 is 1 and jump is 14.
 */
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Compiler.Assembler
{
    /// <exclude/>
    [Unobfuscated]
    [MakeNativeEnum("opcodes.h", "OpCodes", "Op_")]
    enum OpCodes
    {
        nop,
        nop1,
        lineNo,
        brk,
        qryPoly,
        qryLine,
        qryPoint,
        qryStreet,
        rndLine,
        rndPoly,
        rndPoint,
        rndStreet,
        rndInter,
        /// <summary>
        /// The @ only escapes the identifier; the member is named set and has the value 13.
        /// </summary>
        @set,
        jump,
        /// <summary>
        /// Each conditional jump appears twice, plain and with an _f suffix, as adjacent members,
        /// so a condition added in the middle of the list would renumber every later code.
        /// </summary>
        jumpe,
        jumpe_f,
        jumpne,
        jumpne_f,
        jumpg,
        jumpg_f,
        jumpge,
        jumpge_f,
        jumpl,
        jumpl_f,
        jumple,
        jumple_f,
        jumpb,
        jumpb_f,
        jumpnb,
        jumpnb_f,
        createColor,
        createColorParam,
        createPen,
        createBrush,
        createLabel,
        createSymbolFile,
        createSymbolResource,
        createSymbolData,
        createSymbolDot,
        createArrow,
        createShield,
        createShieldBox,
        createFont,
        createShieldMap,
        clear,
        mulF,
        setP,
        antiAliasOn,
        antiAliasOff,
        initDone,
        setIndex1,
        setIndex3,
        executeQry,
        createFilePatternBrush,
        createPatternBrush,
        createData,
        qryLinesCustom,
        qryPointsCustom,
        qryPolysCustom,
        rndCustomLine,
        rndCustomPoly,
        rndCustomPoint,
        drawZ,
        initP,
        qryBackwards,
        qryLinkWise,
        grid,
        /// <summary>
        /// Members after end keep counting upward by position, so adding codes only at the bottom
        /// of the list leaves every existing value unchanged.
        /// </summary>
        end,
        setPerspective,
        setAuxLayer,
        overlayLayer,
        qryPointAddresses,
        rndPointAddresses,
        createColorMap,
        createPenMapped,
        createSymbolCircle,
        createSymbolSquare,
        qrySpeedLimits,
    }

    /// <summary>
    /// Options for rendering.
    /// </summary>
    [MakeNativeEnum("renderoptions.h", "RenderOptions", "RendOpt_")]
    public enum RenderOptions
    {
        /// <exclude/>
        offset,
        /// <exclude/>
        singleDigitisedStreetOffset,
        /// <exclude/>
        invalid,
    }

    /// <exclude/>
    [MakeNativeEnum("RenderType.h", "RenderType")]
    enum RenderType
    {
        /// <summary>
        /// Default is 0, so default(RenderType) selects it; ForceAll is 3.
        /// </summary>
        Default,
        ForcePoint,
        ForceLabel,
        ForceAll,
    }
}
