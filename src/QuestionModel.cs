/*
 * Question is the in-game form of a quiz question. It is built empty, from a text, answer and
 * options, or copied from a QuestionModel, whose four option fields become a four-element array in
 * order. MailStatus pairs an email with an exists flag.
 */
using System;
using UnityEngine;

[Serializable]
public class Question
{
    public Question()
    {

    }

    /// <summary>
    /// The options array is stored as given, not copied, and QuestionId stays null with this
    /// constructor.
    /// </summary>
    public Question(string ques, string ans, string[] opt)
    {
        QuestionText = ques;
        Answer = ans;
        Options = opt;
    }

    /// <summary>
    /// Options is always a new four-element array, Option1 to Option4 in order. QuestionSprite is
    /// not set here and stays null until assigned.
    /// </summary>
    public Question(QuestionModel model)
    {
        QuestionId = model.Qid;
        QuestionText = model.Question;
        Answer = model.Answer;
        Options = new string[4];
        Options[0] = model.Option1;
        Options[1] = model.Option2;
        Options[2] = model.Option3;
        Options[3] = model.Option4;
        IsBonus = model.IsBonus;
        HasImage = model.HasImage;
        this.Category = model.Category;
    }

    public string QuestionId { get; set; }
    public string QuestionText { get; set; }
    public string Category { get; set; }
    public Sprite QuestionSprite { get; set; }
    public string[] Options { get; set; }
    /// <summary>
    /// Held as its own string; nothing in this class checks that it matches one of the Options.
    /// </summary>
    public string Answer { get; set; }
    public bool IsBonus { get; set; }
    public bool HasImage { get; set; }
}

[Serializable]
public class MailStatus
{
    public MailStatus()
    {

    }
    public string email { get; set; }
    public bool exists { get; set; }
}

/// <summary>
/// One question as the question server sends it, in a JSON array read by LitJson;
/// Question(QuestionModel) copies it. Qid and the texts are JSON strings, IsBonus and HasImage
/// JSON booleans.
/// </summary>
[Serializable]
public class QuestionModel
{
    public QuestionModel()
    {

    }

    public string Qid { get; set; }
    public string Question { get; set; }
    public string Answer { get; set; }
    public string Option1 { get; set; }
    public string Option2 { get; set; }
    public string Option3 { get; set; }
    public string Option4 { get; set; }
    public bool IsBonus { get; set; }
    public bool HasImage { get; set; }
    public string Category { get; set; }
}
