/*
 * Defines helper types nested in AddressMatcher for tallying match errors, carrying options and
 * results, and grouping search nodes. ErrorBudget is a value-style tally: its Plus, AddFuzzy and
 * AddNeighbour methods return the same instance when nothing is added and a new instance
 * otherwise, so a budget is not modified after construction. AddressGroup maps a group key and its
 * alias keys to one shared SearchNode and records when any child needs refinement. ChainLink forms
 * a parent-linked chain of levels. The remaining classes are plain field holders.
 */
using System;
using System.IO.Compression;
using System.Collections.Generic;

namespace NativeInterop {
internal partial class AddressMatcher{internal partial class ErrorBudget{public int FuzzyErrors{get{return fuzzyErrorCount;}private set{fuzzyErrorCount=value;}}public int NeighbourErrors{get{return neighbourErrorCount;}private set{neighbourErrorCount=value;}}public int OptionalTokenErrors{get{return optionalTokenErrorCount;}private set{optionalTokenErrorCount=value;}}
public int ApproximateSubstituteErrors{get{return approximateSubstituteErrorCount;}private set{approximateSubstituteErrorCount=value;}}public int DuplicateErrors{get{return duplicateErrorCount;}private set{duplicateErrorCount=value;}}public int SkipErrors{get{return skipErrorCount;}private set{skipErrorCount=value;}}public int PrefixErrors{get{return prefixErrorCount;}private set{prefixErrorCount=value;}}
/// <summary>
/// Empty returns one shared instance. TotalCost weights each category by its cost constant, but
/// PrefixErrors has no term in either sum, so prefix errors affect HasNoErrors and never the cost;
/// for example, 2 fuzzy and 1 skip cost 2*FuzzyErrorCost+SkipErrorCost.
/// </summary>
public static AddressMatcher.ErrorBudget Empty{get{return empty;}}public int TotalCost{get{return FuzzyErrors*FuzzyErrorCost+WeightedNonFuzzyCost;}}public int WeightedNonFuzzyCost{get{return NeighbourErrors*NeighbourErrorCost+OptionalTokenErrors*OptionalTokenErrorCost+ApproximateSubstituteErrors*ApproximateSubstituteErrorCost+DuplicateErrors*DuplicateErrorCost+SkipErrors*SkipErrorCost;}}
/// <summary>
/// HasNoErrors checks all seven counts, including prefix. Plus returns this instance when the other
/// budget is empty; otherwise it builds a new budget and leaves both operands unchanged.
/// </summary>
public bool HasNoErrors{get{return FuzzyErrors==0&&NeighbourErrors==0&&OptionalTokenErrors==0&&ApproximateSubstituteErrors==0&&DuplicateErrors==0&&SkipErrors==0&&PrefixErrors==0;}}public AddressMatcher.ErrorBudget Plus(AddressMatcher.ErrorBudget other){if(other.HasNoErrors) return this;
int fuzzy = (FuzzyErrors) + (other.FuzzyErrors);int neighbour = (NeighbourErrors) + (other.NeighbourErrors);int optionalToken = (OptionalTokenErrors) + (other.OptionalTokenErrors);int approximateSubstitute = (ApproximateSubstituteErrors) + (other.ApproximateSubstituteErrors);int duplicate = (DuplicateErrors) + (other.DuplicateErrors);int skip = (SkipErrors) + (other.SkipErrors);int prefix = (PrefixErrors) + (other.PrefixErrors);
return new AddressMatcher.ErrorBudget(fuzzy,neighbour,optionalToken,approximateSubstitute,duplicate,skip,prefix);}public AddressMatcher.ErrorBudget Plus(AddressMatcher.QueryNode node){
// A node with no edits leaves the budget as it is; otherwise its edit list is converted to a
// budget and added through the budget overload.
System.Collections.Generic.List<MatchScore> edits = node.EditsWithSubstitute;if(edits.Count==0)return this;
return Plus(new AddressMatcher.ErrorBudget(node.EditsWithSubstitute));
}
public AddressMatcher.ErrorBudget AddFuzzy(int count){if(count==0)return this;
// Copies this budget and raises only the fuzzy count; the private setter can be used here because
// the initializer runs inside the class. A zero count returns the same instance.
return new AddressMatcher.ErrorBudget(this){FuzzyErrors=FuzzyErrors+count};
}
public AddressMatcher.ErrorBudget AddNeighbour(int count){if(count==0)return this;
return new AddressMatcher.ErrorBudget(this){NeighbourErrors=NeighbourErrors+count};
}
/// <summary>
/// Emits one MatchScore for each nonzero non-fuzzy count, all at the given position and each with a
/// fixed rank, from neighbour to prefix. Fuzzy errors produce no entry, and an empty budget yields
/// an empty list; for example, 1 neighbour and 2 skip give two entries, Rank3 with 1 and then Rank8
/// with 2.
/// </summary>
public System.Collections.Generic.List<MatchScore> BuildCandidates(int position=(8)){System.Collections.Generic.List<MatchScore> edits=new System.Collections.Generic.List<MatchScore>();
if(NeighbourErrors>0){edits.Add(new MatchScore(position,Rank.Rank3,NeighbourErrors));}
if(OptionalTokenErrors>0){edits.Add(new MatchScore(position,Rank.Rank5,OptionalTokenErrors));}
if(ApproximateSubstituteErrors>0){edits.Add(new MatchScore(position,Rank.Rank6,ApproximateSubstituteErrors));}
if(DuplicateErrors>0){edits.Add(new MatchScore(position,Rank.Rank7,DuplicateErrors));}
if(SkipErrors>0){edits.Add(new MatchScore(position,Rank.Rank8,SkipErrors));}
if(PrefixErrors>0){edits.Add(new MatchScore(position,Rank.Rank1,PrefixErrors));}
return edits;}}
internal class SubstitutionEntry{public AddressMatcher.NodeSpan Token;public StreetAddress Context;public AddressMatcher.ErrorBudget Errors;public bool IsExact;public bool IsComplete;}
internal class ChainLink{public AddressMatcher.ChainLink Parent;public int Level;public ChainLink(int level,AddressMatcher.ChainLink parent){Level=level;Parent=parent;}
/// <summary>
/// A link is added only when the level changes; a null parent or an equal level returns the parent
/// itself, so repeated levels collapse and a null chain stays null.
/// </summary>
public static AddressMatcher.ChainLink Extend(int level,AddressMatcher.ChainLink parent){if(parent==null||level==parent.Level)return parent;
else return new AddressMatcher.ChainLink(level,parent);}
}
/// <summary>
/// Clone is a shallow MemberwiseClone copy of every field.
/// </summary>
internal class MatchOptions{public int Limit;public bool AllowAbbreviations;public bool AllowPartialMatch;public bool IgnoreCase;public bool StrictOrder;public bool KeepPunctuation;public bool AllowMissingNumber;public bool TreatAsPrefix;public bool SkipNoise;public bool RequireStreetType;public bool UseLocalityHints;public bool Verbose;public bool PreferSuffix;public int? MaxResults;public Zennetia.SyraLor.Normalization.AddressFormatFlags FormatFlags=Zennetia.SyraLor.Normalization.AddressFormatFlags.StreetNumFirst;public AddressMatcher.MatchOptions Clone(){return(AddressMatcher.MatchOptions)MemberwiseClone();}}
/// <summary>
/// BestScore starts at the largest ushort, so the first real score is never above it; Results
/// starts empty.
/// </summary>
internal class MatchInfo{public Zennetia.SyraLor.Normalization.NormalizationProfile.ComponentPosition Profile;public object Source;public ushort BestScore=ushort.MaxValue;public System.Collections.Generic.List<MatchScore> Results=new System.Collections.Generic.List<MatchScore>();public AddressMatcher.SubstituteKind Mode=AddressMatcher.SubstituteKind.AllBits;}
/// <summary>
/// Equality depends only on Words, compared through ArrayUtils.Equals; Segments is ignored, and a
/// null or non-marker argument is unequal.
/// </summary>
internal class PreferredMatchMarker{public System.Collections.Generic.List<MatchScore> Segments;public string[] Words;public override bool Equals(object obj){AddressMatcher.PreferredMatchMarker other=obj as AddressMatcher.PreferredMatchMarker;if(other==null)return false;
return Zennetia.SyraLor.ArrayUtils.Equals(Words,other.Words);}
/// <summary>
/// The hash is the sum of the word hashes, so it does not depend on word order; Segments plays no
/// part.
/// </summary>
public override int GetHashCode(){int hash=(0);foreach(string word in Words)hash=hash+( word.GetHashCode());
return hash;}
}
public class NodeFilter{public System.Func<AddressMatcher,AddressMatcher.NodeSpan,bool> Condition;public bool IsEvaluated;public bool IsRejected;}
/// <summary>
/// childrenByKey may map several keys to one child, while childList holds each child once in
/// creation order.
/// </summary>
internal class AddressGroup{public AddressMatcher Matcher;public bool NeedsRefinement;private int depthLimit;public System.Collections.Generic.Dictionary<uint,SearchNode> childrenByKey=new System.Collections.Generic.Dictionary<uint,SearchNode>();private System.Collections.Generic.List<SearchNode> childList=new System.Collections.Generic.List<SearchNode>();public AddressGroup(AddressMatcher matcher,int limit){Matcher=matcher;depthLimit=limit;}
/// <summary>
/// When groupKey is first seen, a child is created with the first existing child (null for the
/// first) and the depth limit. It is then registered under groupKey and every alias, which repoints
/// any alias already mapped.
/// </summary>
public bool Resolve(uint key,RouteSearcher.AddressMatch match,RouteSearcher searcher,uint groupKey,uint[] aliasKeys){SearchNode node = (null);bool complete = (false);bool result = (false);if(!childrenByKey.ContainsKey(groupKey)){SearchNode first=childList.Count>0?childList[0]:null;
SearchNode child=new SearchNode(searcher,Matcher,ref match.Candidate,first,depthLimit);childList.Add(child);
childrenByKey[groupKey]=child;
foreach(uint alias in aliasKeys){childrenByKey[alias]=child;}
}
node=childrenByKey[groupKey];
// An incomplete search flags the group for refinement, but the search result is still returned.
result=node.TryFindForward(key,match,out complete);if(!complete)
NeedsRefinement=(true);return result;}
/// <summary>
/// A ForwardReady child makes Accept return false at once, before any ReportProgress call.
/// </summary>
public bool Accept(int step){bool result=(true);if(HasTerminalChild)return false;
// Result starts true and any dirty child makes it false; the loop still
// runs ReportProgress on every child and may set NeedsRefinement.
foreach(SearchNode child in childList){if(!child.ReportProgress(step))
NeedsRefinement=(true);result=result&&((!child.IsDirty));}
return result;}
public bool HasTerminalChild{get{return childList.Exists(child=>child.ForwardReady);}}
public bool HasAmbiguousChild{get{return childList.Exists(child=>child.BackwardReady);}}
/// <summary>
/// Returns the live list, not a copy, so callers see later additions.
/// </summary>
internal System.Collections.Generic.List<SearchNode> Children{get{return childList;}}
}
internal class GraftRecord{public AddressMatcher Matcher;public System.Collections.Generic.Dictionary<int,int> Substitutions;}
private class Candidate{public AddressMatcher.NodeSpan Token;public int Position;public System.Collections.Generic.List<MatchScore> Results;}
}
}
