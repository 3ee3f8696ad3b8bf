/*
 * Splits a space-separated command string into words and broadcasts them; On and
 * OnCommandReceivedAsObservable keep only commands whose first word matches, ignoring case, and
 * yield the remaining words.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;

public class CommandsFromAnimation : MonoBehaviour {
    public event Action<string[]> OnCommandReceived;

    private void Command(string rawArgs) {
        var args = rawArgs.Split(' ');
        OnCommandReceived?.Invoke(args);
    }

    public IObservable<string[]> On(string command) => OnCommandReceivedAsObservable(command);

    public IObservable<string[]> OnCommandReceivedAsObservable(string command) {
        // An empty rawArgs still splits into one empty element, so args[0] always exists.
        return Observable.FromEvent<string[]>(e => OnCommandReceived += e, e => OnCommandReceived -= e)
            .Where(args => string.Equals(args[0], command, StringComparison.InvariantCultureIgnoreCase))
            .Select(args => args.Skip(1).ToArray());
    }
}
