using System;
using UnityEngine;

[Serializable]
public class Question
{
    public Question()
    {

    }

    public Question(string ques, string ans, string[] opt)
    {
        QuestionText = ques;
        Answer = ans;
        Options = opt;
    }

    /// <summary>
    /// Options always has four slots, in Option1 to Option4 order.
    /// </summary>
    public Question(QuestionModel model)
    {
        QuestionId = model.Qid;
        QuestionText = model.Question;
        Answer = model.Answer;
        // The four slots are filled in Option1 to Option4 order.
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
