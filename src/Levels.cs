/*
 * Loads a stage map into a 19-row by 11-column grid of cell codes, along with two JSON lines for
 * stage status and mission. The map comes from a bundled text resource or, when isTest is set,
 * from a web download. Load uses the arcade resource folder or the download, and LoadLevel uses
 * the level folder. Both allocate a fresh zeroed grid and reset the diamond count before parsing,
 * so the parser only has to fill cells. Parsing ends at the first missing or short line, and that
 * ending sends gameReset to the named manager objects.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class Levels : Singleton<Levels>
{
    bool isTest = false;
    public TextAsset data;
    // Local File Stream
    StreamReader dataStream;
    FileStream file;
    /// <summary>
    /// Grid of cell codes indexed [row, column]. Row 0 is the bottom, because the first map line
    /// fills row 18.
    /// </summary>
    public int[,] cubes = new int[1, 1];

    public JsonData status;

    public JsonData mission;

    /// <summary>
    /// Count of cells whose code is 11 or 12. It is recomputed on each load.
    /// </summary>
    public int totalDia = 0;

    string dataURL = "http://maps.example/TETRIS2/";

    void Start()
    {
        // Keeps the loaded map alive across scene changes.
        DontDestroyOnLoad(this);
    }

    public void Load(int stage)
    {
        cubes = new int[19, 11];
        totalDia = 0;

        if (isTest)
        {
            dataURL = "http://maps.example/TETRIS2/";
            string url = dataURL + stage.ToString() + ".txt";

            StartCoroutine(GetData(url));
        }
        else
        {
            LoadLocal("Arcade/", stage);
        }
    }

    public void LoadLevel(int stage)
    {
        cubes = new int[19, 11];
        totalDia = 0;

        LoadLocal("LEVEL/", stage);
    }

    /// <summary>
    /// Download path, reached only when isTest is set. On a network error it only logs, so no
    /// gameReset is sent and the grid stays zeroed. Parsing matches LoadLocal with every cell
    /// divided by 10, but only AcadeManager is told to reset.
    /// </summary>
    IEnumerator GetData(string url)
    {
        WWW web = new WWW(url);
        yield return web;
        if (null != web.error)
        {
            Debug.Log("ERROR -----------------------------------------------------");
        }
        else
        {
            using (FastStringReader reader = new FastStringReader(web.text))
            {
                bool isStop = false;
                int i = 0;
                while (!isStop)
                {
                    string line = reader.ReadLine();
                    if (line == null || line.Length < 3)
                    {
                        isStop = true;
                        reader.Close();
                        if (GameObject.Find("AcadeManager")) GameObject.Find("AcadeManager").SendMessage("gameReset");
                        break;
                    }
                    // load status & mission
                    if (i == 0)
                    {
                        Debug.Log(line);
                        status = JsonMapper.ToObject(line);
                    }
                    else if (i == 1)
                    {
                        Debug.Log(line);
                        mission = JsonMapper.ToObject(line);
                    }
                    else
                    {
                        string[] numStr = line.Split(","[0]);

                        for (int j = 0; j < numStr.Length - 1; j++)
                        {
                            cubes[18 - (i - 2), j] = int.Parse(numStr[j]) / 10;
                            if (cubes[18 - (i - 2), j] == 11 || cubes[18 - (i - 2), j] == 12)
                            {
                                totalDia++;
                            }
                        }

                    }
                    i++;
                }
            }
        }
    }

    public void LoadLocal(string path, int stage)
    {
        // Resource paths take the form map/ plus folder plus stage, so folder Arcade/ and stage 3
        // give map/Arcade/3. A missing resource returns early, leaving the zeroed grid and sending
        // no gameReset.
        data = Resources.Load("map/" + path + stage, typeof(TextAsset)) as TextAsset;

        if (data == null)
        {
            return;
        }
        using (FastStringReader reader = new FastStringReader(data.text))
        {
            bool isStop = false;
            int i = 0;
            while (!isStop)
            {
                string line = reader.ReadLine();
                // A line shorter than three characters counts as the end of the map, so a blank
                // trailing line stops parsing. The reset messages are sent only here, after the
                // grid is complete.
                if (line == null || line.Length < 3)
                {
                    isStop = true;
                    reader.Close();
                    if (GameObject.Find("AcadeManager")) GameObject.Find("AcadeManager").SendMessage("gameReset");
                    if (GameObject.Find("LevelManager")) GameObject.Find("LevelManager").SendMessage("gameReset");
                    break;
                }
                // load status & mission
                if (i == 0)
                {
                    status = JsonMapper.ToObject(line);
                }
                else if (i == 1)
                {
                    mission = JsonMapper.ToObject(line);
                }
                else
                {
                    // Map line i becomes grid row 18 - (i - 2), so the third line of the file
                    // fills the top row. More than 19 grid lines, or more than 11 fields per line,
                    // run outside the array and throw.
                    string[] numStr = line.Split(","[0]);

                    // The loop stops one short of the split count because each row ends with a
                    // comma, which leaves an empty last field. For example, 110,0,35, splits into
                    // four fields and fills three cells.
                    for (int j = 0; j < numStr.Length - 1; j++)
                    {
                        // Arcade maps store ten times the code, and integer division drops the
                        // last digit, so 110 becomes 11 and 35 becomes 3. Level maps store the
                        // code as is.
                        if (path.Contains("LEVEL"))
                        {
                            cubes[18 - (i - 2), j] = int.Parse(numStr[j]);
                        }
                        else
                        {
                            cubes[18 - (i - 2), j] = int.Parse(numStr[j]) / 10;
                        }
                        // The tally runs after the arcade division, so raw arcade values from 110
                        // to 129 all count as 11 or 12.
                        if (cubes[18 - (i - 2), j] == 11 || cubes[18 - (i - 2), j] == 12)
                        {
                            totalDia++;
                        }
                    }
                }
                i++;
            }
        }

    }
}
