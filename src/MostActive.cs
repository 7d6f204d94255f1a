/*
 * Admin report that lists the most active leads for a date range, either for all vehicles or for
 * one chosen model. When the panel is opened normally, ViewWillAppear rebuilds a model button for
 * each non-kmi vehicle, sets the range to the last 30 days and loads the list for all models. The
 * date fields insert their own slashes while typing. When editing ends, InputFieldEnded checks the
 * edited text and reloads through SelectData. SelectData re-checks both dates, fills userContainer
 * and remembers the model in current_model.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using LordaRia.UINavigation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Most active.
/// </summary>
public class MostActive : UIManagerPanel {
    public InputField   startDateInput;
    public InputField   endDateInput;
    public Transform    flowLayout;
    public GameObject   modelChoicePrefab;
    public Transform    userContainer;
    public GameObject   textPrefab;
    /// <summary>
    /// Holds the last model passed to a successful SelectData, where null means all models;
    /// InputFieldEnded reloads with it after a date edit.
    /// </summary>
    public string       current_model;

    /* Open */

    /// <summary>
    /// View will appear.
    /// </summary>
    /// <param name="fromBackButton">If set to <c>true</c> from back button.</param>
    public override void ViewWillAppear( bool fromBackButton )
    {
        // Coming back with the back button keeps the existing buttons, dates and list as they
        // were.
        if( !fromBackButton )
        {
            foreach( Transform child in flowLayout )
            {
                GameObject.Destroy( child.gameObject );
            }
            
            foreach( Transform child in userContainer )
            {
                GameObject.Destroy( child.gameObject );
            }

            foreach( VehicleModel vehicle in Data.INSTANCE.vehicles )
            {
                if (!vehicle.kmi)
                {
                    ModelChoiceBtn model_choice = GameObject.Instantiate( modelChoicePrefab, flowLayout ).GetComponent<ModelChoiceBtn>();
                    model_choice.label.text = vehicle.name;
                    model_choice.model_identifier = vehicle.model_identifier;
                }
            }

            startDateInput.text = DateTime.Now.AddDays(-30).ToString("dd/MM/yyyy");
            endDateInput.text = DateTime.Now.ToString("dd/MM/yyyy");
            // Passing null requests leads across all models for the default range.
            SelectData(null);
        }
    }

    /* Actions */

    
    
    /// <summary>
    /// Inputs the field start updated.
    /// </summary>
    /// <param name="text">Text.</param>
    public void InputFieldStartUpdated(string text)
    {
        // Slashes are inserted at positions 2 and 5 as the user types. For example "0103" becomes
        // "01/03", and "01/032" becomes "01/03/2".
        if (text.Length > 2 && text[2] != '/')
        {
            text = text.Insert(2, "/");
        }
        
        if (text.Length > 5 && text[5] != '/')
        {
            text = text.Insert(5, "/");
        }

        // Caps the text at 10 characters, the length of dd/MM/yyyy, by dropping the last one:
        // "01/03/20245" becomes "01/03/2024".
        if (text.Length > 10)
        {
            text = text.Remove(text.Length - 1);
        }
        
        // The caret is moved to the end so that typing continues after any inserted slash.
        startDateInput.caretPosition = text.Length;
        startDateInput.text = text;
    }
    
    /// <summary>
    /// Inputs the field end updated.
    /// </summary>
    /// <param name="text">Text.</param>
    public void InputFieldEndUpdated(string text)
    {
        if (text.Length > 2 && text[2] != '/')
        {
            text = text.Insert(2, "/");
        }
        
        if (text.Length > 5 && text[5] != '/')
        {
            text = text.Insert(5, "/");
        }
        
        if (text.Length > 10)
        {
            text = text.Remove(text.Length - 1);
        }

        endDateInput.caretPosition = text.Length;
        endDateInput.text = text;
    }

    /// <summary>
    /// Inputs the ended, then update.
    /// </summary>
    /// <param name="text">Text.</param>
    public void InputFieldEnded(string text)
    {
        DateTime time;
        // Only the edited field's text is checked here; SelectData parses both fields again before
        // loading.
        bool parsed = DateTime.TryParseExact(text, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out time);
        
        if (parsed)
        {
            SelectData(current_model);
        }
        else if (UIManager.INSTANCE.stack.Find((GameObject panel) =>  { return panel.name == "Warning"; } ) == null)
        {
            UIManager.INSTANCE.ShowWarning("ERROR",
                                           "Invalid date\n\nPlease try again",
                                           "OKAY",
                                           null,
                                           (btnString) =>
                                           {
                                               UIManager.INSTANCE.PopPanelFromStack();
                                           });
        }
    }

    /// <summary>
    /// Selects the data.
    /// </summary>
    /// <returns>The data.</returns>
    /// <param name="model_identifier">Model identifier.</param>
    public Color SelectData(string model_identifier)
    {
        DateTime startDate;
        bool dateParsed = DateTime.TryParseExact(startDateInput.text, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out startDate);
        
        DateTime endDate;
        // The &= operator does not short-circuit, so the end date is always parsed, and the result
        // is true only if both dates parse.
        dateParsed     &= DateTime.TryParseExact(endDateInput.text, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out endDate);

        if (!dateParsed)
        {
            if (UIManager.INSTANCE.stack.Find((GameObject panel) =>  { return panel.name == "Warning"; } ) == null)
            {
                UIManager.INSTANCE.ShowWarning("ERROR",
                                               "Invalid date\n\nPlease try again",
                                               "OKAY",
                                               null,
                                               (btnString) =>
                                               {
                                                   UIManager.INSTANCE.PopPanelFromStack();
                                               });
            }
            
            // On a bad date, the list, the button colours and current_model are all left as they
            // were.
            return Color.white;
        }
        
        List<KeyValuePair<string, int>> activeLeads = 
        Data.INSTANCE.adminData.GetMostActiveLeads(model_identifier, startDate.ToString(), endDate.ToString(), 100);

        foreach (Transform child in userContainer)
        {
            GameObject.Destroy( child.gameObject );
        }
        
        int i = 1;
        foreach(KeyValuePair<string, int> lead in activeLeads)
        {
            Text label = GameObject.Instantiate( textPrefab, userContainer ).GetComponent<Text>();
            label.gameObject.AddComponent<CanvasGroup>();
            // Numbers the leads from 1 in the order they were returned and shows only the name;
            // lead.Value is not shown.
            label.text      = i + ". " + lead.Key;
            label.alignment = TextAnchor.MiddleLeft;
            
            i++;
        }
        
        current_model = model_identifier;
        foreach (Transform child in flowLayout)
        {
            ModelChoiceBtn modelChoiceBtn = child.GetComponent<ModelChoiceBtn>();
            
            // Every button except the one for this model is reset to white; the matching button is
            // left for the caller to colour. With null, every button with a non-null identifier is
            // reset.
            if (modelChoiceBtn.model_identifier != model_identifier)
            {
                modelChoiceBtn.img.color = Color.white;
            }
        }

        // Gray is returned only after a successful load, and white when the dates are invalid.
        return Color.gray;
    }
}
