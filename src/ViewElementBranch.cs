using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/*
 * This class exists to make it easier to create temporary View structures.
 * It does this by providing the ability to create a root trunk GameObject that has a 
 * branch for each segment of the compound view that will exist.
 * Each branch (SubBranch) will create a ViewTransition with a set of leaves (GameObjects), after the 
 * transition has completed execution we check if there is a method associated with the finished of that SubBranch.
 * After the checking of the SubBranch, we check if that SubBranch is empty
 *   1. If the branch is not empty nothing happens
 *   2. If the SubBranch is empty then we destroy the SubBranch
 */
public class ViewElementBranch : MonoBehaviour {
    /// <summary>
    /// One SubBranch per name, each with its own child GameObject. A branch removes itself from
    /// this dictionary after its transition ends with no leaves.
    /// </summary>
    private Dictionary<string, SubBranch> branches = new Dictionary<string,SubBranch>(); 
    private Transform branchTrunk;

    public Transform GetBranchTransform(string branchName) {
        return HasBranch(branchName) ? GetBranch(branchName).transform : null;
    }

    public void CloseBranch(string branchName) {
        SetBranchElements(branchName, new string[0]);
    }

    public void SetBranchElements(string branchName, params string[] elements) {
        SetBranchElements(branchName, elements, null);
    }

    /// <summary>
    /// Same as SetBranchElements but with Intent.Immediate, and without a finished callback.
    /// </summary>
    public void SetBranchElementsImmediate(string branchName, params string[] elements) {
        SubBranch branch = GetBranch(branchName);
        branch = ClearSubBranchTransitions(branch);
        branch.SetLeafs(elements, null);
        branch.transition = ViewTransition.Prepare(View.FromElements(elements), ViewTransition.Intent.Immediate, branch.name);
    }

    public void SetBranchElements(string branchName, string[] elements, Action<string> finishedMethod) {
        SubBranch branch = GetBranch(branchName);
        branch = ClearSubBranchTransitions(branch);
        branch.SetLeafs(elements, finishedMethod);
        branch.transition = ViewTransition.Prepare(View.FromElements(elements), ViewTransition.Intent.Forward, branch.name);
    }

    public void SetBranchElements(string branchName, string[] elements, Action<string> finishedMethod, string trunkName) {
        SubBranch branch = GetBranch(branchName, trunkName);
        branch = ClearSubBranchTransitions(branch);
        branch.SetLeafs(elements, finishedMethod);
        branch.transition = ViewTransition.Prepare(View.FromElements(elements), ViewTransition.Intent.Forward, branch.name);
    }

    public bool HasBranch(string branchName) {
        return branches.ContainsKey(branchName);
    }

    /// <summary>
    /// Restarts any closing already in progress. finishedMethod runs only after every branch has
    /// finished and removed itself. A null callback is replaced with an empty one.
    /// </summary>
    public void CloseAllBranches(Action finishedMethod) {
        StopCoroutine("ProcessCloseAllBranches" );
        StartCoroutine("ProcessCloseAllBranches", finishedMethod != null ? finishedMethod : () => { });
    }

    protected virtual void DoOnEnable() {

    }

    private void OnEnable() {
        branchTrunk = this.transform;
        DoOnEnable();
    }

    /// <summary>
    /// A branch with a running transition is destroyed and then recreated under the same name and
    /// parent.
    /// Ending the old transition this way means its on_finished cannot fire against the new leaves.
    /// The returned branch is the new instance.
    /// </summary>
    private SubBranch ClearSubBranchTransitions(SubBranch subBranch) {
        if (subBranch != null && subBranch.transition != null) {
          //need to destroy the branch and we need to re-create it
          string branchName = subBranch.name;
          Transform trunk = subBranch.transform.parent;

          RemoveBranch(subBranch);
          subBranch = GetBranch(branchName, trunk);
        }

        return subBranch;
    }

    /// <summary>
    /// Copies the values to an array because SetBranchElements can remove and re-add dictionary
    /// entries while the loop runs.
    /// </summary>
    private System.Collections.IEnumerator ProcessCloseAllBranches(Action finishedMethod) {
        SubBranch[] branchArray = branches.Values.ToArray();
        foreach (SubBranch branch in branchArray) {
            SetBranchElements(branch.name, new string[0], null);
        }

        while (branches.Count > 0) {
            yield return new WaitForEndOfFrame();
        }

        finishedMethod();
    }

    private SubBranch GetBranch(string branchName) { return GetBranch(branchName, branchTrunk); }

    /// <summary>
    /// If trunkName is not found, a warning is logged and the branch is created with no parent.
    /// </summary>
    private SubBranch GetBranch(string branchName, string trunkName) { 
        GameObject trunkObject = GameObject.Find(trunkName);
        if (!trunkObject) {
            Utilities.Log.Warning("ViewElementBranch: GetBranch: Could not locate the desired branch");
        }

        return GetBranch(branchName, trunkObject ? trunkObject.transform : null); 
    }

    /// <summary>
    /// Creates the branch on first use only; later calls ignore trunk, so an existing branch keeps
    /// its parent.
    /// </summary>
    private SubBranch GetBranch(string branchName, Transform trunk) {
        if (!branches.ContainsKey(branchName)) {
            Transform newTransform = new GameObject().transform;

            branches.Add(branchName, new SubBranch(branchName, newTransform, trunk, RemoveBranch));
        }

        return branches[branchName];
    }

    private void RemoveBranch(SubBranch subBranch) {
        if (subBranch == null) {
            return;
        }

        if (!String.IsNullOrEmpty(subBranch.name)) {
            if (branches.ContainsKey(subBranch.name)) {
                branches.Remove(subBranch.name);
            }
        }

        subBranch.Destroy();
    }

    /*
     * Class to abstract working with the NGUI transition and the location to add the card
     * This is a dependent behavior of ViewElementBranch and relies on it being created. This class
     * should never be public or used outside of ViewElementBranch. There is no way to protect this via
     * C# or we could move it to another file and keep the access level down.
     */
    private class SubBranch {
        public readonly string name;
        private Action<string> finishedMethod;
        private Action<SubBranch> removeFromTrunkMethod;
        private string[] leafs = new string[0];
        private ViewTransition currentTransition;
        private bool destroyed;

        /// <summary>
        /// Parents the new transform under parent and resets its local transform, so that leaves
        /// appear relative to the trunk.
        /// </summary>
        public SubBranch(string name, Transform transform, Transform parent, Action<SubBranch> removeFromTrunkMethod) {
            this.name = name;
            this.transform = transform;
            this.transform.name = this.name;
            this.transform.parent = parent;
            this.removeFromTrunkMethod = removeFromTrunkMethod;

            this.transform.MakeLocalIdentity();
        }

        public Transform transform { get; private set; }

        /// <summary>
        /// Setting a transition ends the previous one first. A destroyed branch accepts no new
        /// transition. The new transition starts playing at once.
        /// </summary>
        public ViewTransition transition {
            set {
                ClearTransition();

                if (!destroyed) {
                    currentTransition = value;
                    if (currentTransition != null) {
                        currentTransition.on_finished = CheckBranch;
                        currentTransition.Play(false);
                    }
                }
            }

            get {
                return currentTransition;
            }
        }

        /// <summary>
        /// transform is nulled before RemoveFromTrunk, so when RemoveBranch calls Destroy again,
        /// that second call does nothing.
        /// </summary>
        public void Destroy() {
            ClearTransition();

            if (transform != null) {
                transform.name = String.Empty;
                GameObject.Destroy(transform.gameObject);
                transform = null;
                RemoveFromTrunk();
            }
        }

        public int leafCount {
            get {
                return leafs.Length;
            }
        }

        public void SetLeafs(string[] leafNames, Action<string> finishedMethod) {
            leafs = leafNames != null ? leafNames : new string[0];
            this.finishedMethod = finishedMethod;
        }

        /// <summary>
        /// The field is cleared before End(), so that if End fires on_finished synchronously,
        /// CheckBranch sees null and returns.
        /// </summary>
        private void ClearTransition() {
            if (currentTransition != null) {
                ViewTransition transition = currentTransition;
                currentTransition = null;
                transition.End();
                transition.on_finished = null;
            }
        }

        /// <summary>
        /// The callback is cleared before it is invoked, so the branch leaves the trunk at most
        /// once.
        /// </summary>
        private void RemoveFromTrunk() {
            if (removeFromTrunkMethod != null) {
                Action<SubBranch> removeFromTrunk = removeFromTrunkMethod;
                removeFromTrunkMethod = null;
                removeFromTrunk(this);
            }
        }

        /// <summary>
        /// Called when a transition finishes. A branch with zero leaves marks itself destroyed and
        /// leaves the trunk before finishedMethod runs. The callback fires only once.
        /// </summary>
        private void CheckBranch() {
            if (currentTransition == null) {
                return;
            }

            currentTransition.on_finished = null;
            currentTransition = null;

            if (!destroyed) {
                //if all of the leaves are empty then destroy ourselves
                if (leafs.Length == 0) {
                    destroyed = true;
                }

                //if we are already scheduled to destroy, then remove ourselves from the trunk
                if (destroyed) {
                    RemoveFromTrunk();
                }

                //if there is a close method associated with this branch, call it now that the transition has completed.
                Action<string> finished = finishedMethod;
                finishedMethod = null;

                if (finished != null) {
                    finished(name);
                }
            }

            //branch is empty so we can destroy ourselves
            if (destroyed) {
                Destroy();
            }
        }
    }
}
