namespace LordaVan.Core.Policy;

/// <summary>
/// 정책 파일 검증 결과.
/// </summary>
public class PolicyValidationResult
{
    /// <summary>정책 파일 경로</summary>
    public string FilePath { get; set; } = "";

    /// <summary>파싱된 정책</summary>
    public OraPolicyFile? Policy { get; set; }

    /// <summary>서명 유효성</summary>
    public bool SignatureValid { get; set; }

    /// <summary>검증 요약</summary>
    public PolicySummary? Summary { get; set; }

    /// <summary>검증 오류 목록 (하나라도 있으면 반려)</summary>
    public List<PolicyIssue> Errors { get; set; } = new();

    /// <summary>경고 목록 (적용은 가능하지만 주의)</summary>
    public List<PolicyIssue> Warnings { get; set; } = new();

    /// <summary>검증 통과 여부 (오류 0건)</summary>
    public bool IsValid => Errors.Count == 0;

    /// <summary>
    /// Any call here makes IsValid false, and duplicate codes are kept as separate entries.
    /// </summary>
    public void AddError(string code, string msg)
        => Errors.Add(new PolicyIssue { Code = code, Message = msg });

    /// <summary>
    /// Warnings never change IsValid.
    /// </summary>
    public void AddWarning(string code, string msg)
        => Warnings.Add(new PolicyIssue { Code = code, Message = msg });
}

/// <summary>
/// 검증 이슈.
/// </summary>
public class PolicyIssue
{
    public string Code { get; set; } = "";
    public string Message { get; set; } = "";
}
