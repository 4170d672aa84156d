/*
 * Maps an operation name, lowercased first so case is ignored, to "-", "+" or "="; any other name
 * yields an empty string.
 */
using System;
using GolemArcana;

public static class DeepDiveHelpers {
    public static string GetSignFromOperation(string operation) {
        operation = operation.ToLower();

        if(operation == "subtract") {
            return "-";
        }
        else if(operation == "add") {
            return "+";
        }
        else if(operation == "set") {
            return "=";
        }
        else {
            return string.Empty;
        }
    }
}
